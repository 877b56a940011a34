namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.SivilstatusSiste"
    /// </summary>
    public enum GarmezoPersonSivilstatusSisteOutput
    {
        /// <summary>
        /// SisteSivilstatus is 0; Nr is 1 and SivilStatusId 2.
        /// </summary>
        SisteSivilstatus,
        Nr,
        SivilStatusId
    }
}
