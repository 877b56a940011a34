/*
 * Declares eleven field identifiers led by PartiVerv; this enum puts FraAar and TilAar at 1 and 2
 * rather than near the end.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.PartiVerv"
    /// </summary>
    public enum GarmezoPersonPartiVervOutput
    {
        PartiVerv,
        FraAar,
        TilAar,
        PartiOrgan,
        Sted,
        Verv,
        PartivervId,
        PartiNivaaKode,
        PartiNivaaNavn,
        HovedYrke,
        Merknad
    }
}
