/*
 * Declares ten field identifiers led by Litteratur, implicitly numbered in declaration order, so
 * Merknad is 9 and any insertion shifts it.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Litteratur"
    /// </summary>
    public enum GarmezoPersonLitteraturOutput
    {
        Litteratur,
        LitteraturId,
        TypeKode,
        TypeNavn,
        Forfatter,
        Tittel,
        Forlag,
        UtgivelsesSted,
        UtgivelsesAar,
        Merknad
    }
}
