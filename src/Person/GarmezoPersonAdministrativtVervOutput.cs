/*
 * Declares eight field identifiers led by AdministrativtVerv; values run 0 to 7 by position, so
 * inserting a member renumbers every one after it.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.AdministrativtVerv"
    /// </summary>
    public enum GarmezoPersonAdministrativtVervOutput
    {
        AdministrativtVerv,
        VervId,
        Verv,
        Institusjon,
        FraAar,
        TilAar,
        HovedYrke,
        Merknad
    }
}
