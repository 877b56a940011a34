/*
 * Declares ten field identifiers led by OrgVerv, numbered 0 to 9, ending with HovedYrke and
 * Merknad like the Person OffentligVerv enum.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.OrgVerv"
    /// </summary>
    public enum GarmezoPersonOrgVervOutput
    {
        OrgVerv,
        OrgVervId,
        NivaaKode,
        NivaaNavn,
        Verv,
        Institusjon,
        FraAar,
        TilAar,
        HovedYrke,
        Merknad
    }
}
