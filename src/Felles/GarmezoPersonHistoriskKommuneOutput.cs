/*
 * Declares six field identifiers led by HistoriskKommune, implicitly numbered 0 to 5 in
 * declaration order, with no OutputField attributes.
 */
namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.HistoriskKommune"
    /// </summary>
    public enum GarmezoPersonHistoriskKommuneOutput
    {
        HistoriskKommune,
        KommuneKode,
        KommuneNavn,
        FylkeNavn,
        FraÅr,
        TilÅr
    }
}
