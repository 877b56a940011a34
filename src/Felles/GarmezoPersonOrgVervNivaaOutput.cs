namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.OrgVervNivaa"
    /// </summary>
    public enum GarmezoPersonOrgVervNivaaOutput
    {
        /// <summary>
        /// OrgNivaa is 0, so default(GarmezoPersonOrgVervNivaaOutput) equals this member.
        /// </summary>
        OrgNivaa,
        OrgNivaaKode,
        OrgNivaaNavn
    }
}
