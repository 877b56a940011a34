/*
 * Declares fourteen field identifiers led by KommunaltVerv. VervKode through Merknad share names,
 * order and values (5 to 13) with the Person GarmezoPersonFylkesVervOutput enum.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.KommunaleVerv"
    /// </summary>
    public enum GarmezoPersonKommunaleVervOutput
    {
        KommunaltVerv,
        VervType,
        KommuneKode,
        KomFylkId,
        KommuneNavn,
        VervKode,
        VervNavn,
        OrganKode,
        OrganNavn,
        KomPeriodeKode,
        KomPeriodeTekst,
        FraAar,
        TilAar,
        Merknad
    }
}
