namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.SivilstatusTyperUt"
    /// </summary>
    public enum GarmezoPersonSivilstatusTyperUtOutput
    {
        /// <summary>
        /// Utstatus is 1 here, while Person's Sivilstatus enum has UtStatus at 4.
        /// </summary>
        SivilstatusType,
        Utstatus,
        Visning
    }
}
