/*
 * Declares seven field identifiers, PersonId first at 0 and Mobil last at 6, with a single Epost
 * member.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.NavninfoKandidat"
    /// </summary>
    public enum GarmezoPersonNavninfoKandidatOutput
    {
        PersonId,
        Fornavn,
        Etternavn,
        Adresse,
        PostNr,
        Epost,
        Mobil
    }
}
