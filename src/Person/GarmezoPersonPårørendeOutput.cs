/*
 * Declares twelve field identifiers numbered 0 to 11. The leading member is spelled Pårørende
 * while later members use the Paarorende spelling, so references must match each spelling exactly.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Pårørende"
    /// </summary>
    public enum GarmezoPersonPårørendeOutput
    {
        Pårørende,
        PersonId,
        PaarorendeNmr,
        PaarorendeType,
        PaarorendeTypeTekst,
        Navn,
        Adresse,
        PostNmr,
        PostSted,
        Mobil,
        TlfArbeid,
        TlfPrivat
    }
}
