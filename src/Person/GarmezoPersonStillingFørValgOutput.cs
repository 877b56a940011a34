/*
 * Declares eleven field identifiers numbered 0 to 10. The leading member is spelled
 * StillingForValg with o, although the type name uses ø.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.StillingFørValg"
    /// </summary>
    public enum GarmezoPersonStillingFørValgOutput
    {
        StillingForValg,
        Type,
        Aar,
        StillingTypeKode,
        StillingType,
        YrkeTittel,
        YrkeBeskrivelse,
        YrkeTypeKode,
        FoeretterId,
        YrkeType,
        OrgNavn
    }
}
