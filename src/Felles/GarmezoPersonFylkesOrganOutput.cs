namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.FylkesOrgan"
    /// </summary>
    public enum GarmezoPersonFylkesOrganOutput
    {
        /// <summary>
        /// FylkesOrgan is 0, the enum's default; inserting above shifts Kode and Navn.
        /// </summary>
        FylkesOrgan,
        FylkesOrganKode,
        FylkesOrganNavn
    }
}
