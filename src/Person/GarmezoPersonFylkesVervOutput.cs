/*
 * Declares fourteen field identifiers led by FylkesVerv, numbered 0 to 13. The same type name
 * exists in Garmezo.Preutfylling.Felles, so code that imports both namespaces must qualify it.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.FylkesVerv"
    /// </summary>
    public enum GarmezoPersonFylkesVervOutput
    {
        FylkesVerv,
        KomFylkId,
        VervType,
        FylkesKode,
        FylkesNavn,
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
