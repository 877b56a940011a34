/*
 * Declares twelve field identifiers numbered 0 to 11 and led by Yrke. The type name also exists in
 * the Felles namespace, so importing both namespaces requires qualification.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.OffentligVerv"
    /// </summary>
    public enum GarmezoPersonOffentligVervOutput
    {
        Yrke,
        OffVervId,
        NivaaKode,
        NivaaNavn,
        Verv,
        Nemd,
        UtvalgsNummer,
        Sted,
        FraAar,
        TilAar,
        HovedYrke,
        Merknad
    }
}
