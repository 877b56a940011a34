/*
 * Declares six field identifiers led by PolitiskRaadgiver, ending with DepKode and DepNavn at
 * values 4 and 5.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.PolitiskRaadgivere"
    /// </summary>
    public enum GarmezoPersonPolitiskRaadgivereOutput
    {
        PolitiskRaadgiver,
        FraDato,
        TilDato,
        Verv,
        DepKode,
        DepNavn
    }
}
