/*
 * Declares ten field identifiers led by PartiSkifte, with Dato, År and Måned members for each of
 * the Fra and Til sides (FraDato 4, TilDato 7).
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Partiskifte"
    /// </summary>
    public enum GarmezoPersonPartiskifteOutput
    {
        PartiSkifte,
        Parti,
        Merknad,
        PartiSkifteId,
        FraDato,
        FraÅr,
        FraMåned,
        TilDato,
        TilÅr,
        TilMåned
    }
}
