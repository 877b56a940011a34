/*
 * Declares three field identifiers led by OffentligVervNivaa, implicitly numbered 0 to 2 and
 * carrying no OutputField attributes.
 */
namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.OffentligVervNivaa"
    /// </summary>
    public enum GarmezoPersonOffentligVervNivaaOutput
    {
        OffentligVervNivaa,
        OffentligVervNivaaKode,
        OffentligVervNivaaNavn
    }
}
