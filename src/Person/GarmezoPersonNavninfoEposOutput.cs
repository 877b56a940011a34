/*
 * Declares eleven field identifiers that start with PersonId rather than a member named after the
 * enum; implicit values run 0 to 10.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.NavninfoEpos"
    /// </summary>
    public enum GarmezoPersonNavninfoEposOutput
    {
        PersonId,
        Fornavn,
        Etternavn,
        FodselsDato,
        TypePerson,
        Adresse,
        PostNr,
        EpostIntern,
        EpostPrivat,
        Mobil,
        Fylke
    }
}
