/*
 * Declares thirteen field identifiers led by Sivilstatus, numbered 0 to 12. SivilstatusId and
 * SivilStatusNummer differ in capitalisation, and since C# identifiers are case-sensitive,
 * references must match each one exactly.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Sivilstatus"
    /// </summary>
    public enum GarmezoPersonSivilstatusOutput
    {
        Sivilstatus,
        SivilstatusId,
        SivilStatusNummer,
        InnStatus,
        UtStatus,
        InnAar,
        UtAar,
        PartnerEtternavn,
        PartnerFornavn,
        PartnerStilling,
        PartnerFoedtDato,
        PartnerDoedDato,
        Merknad
    }
}
