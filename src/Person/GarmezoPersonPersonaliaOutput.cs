/*
 * Declares twenty-six field identifiers numbered 0 to 25, with no member named after the enum.
 * TlfPrivat, TlfArbeid and Mobiltlf are each followed by their own Hemmelig and Ikkepubliser
 * members, so TlfPrivat is 14 and Mobiltlf 20.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Personalia"
    /// </summary>
    public enum GarmezoPersonPersonaliaOutput
    {
        NsdPersonId,
        PersonId,
        FulltFornavn,
        Fornavn,
        Etternavn,
        FodselsDato,
        YrkeKode,
        Yrke,
        Stilling,
        HjemKommuneKode,
        HjemKommune,
        Adresse,
        PostNr,
        PostSted,
        TlfPrivat,
        TlfPrivHemmelig,
        TlfPrivIkkepubliser,
        TlfArbeid,
        TlfArbHemmelig,
        TlfArbIkkepubliser,
        Mobiltlf,
        MobiltlfHemmelig,
        MobiltlfIkkepubliser,
        EpostPrivat,
        EpostPrivatOffentlig,
        EpostArbeid
    }
}
