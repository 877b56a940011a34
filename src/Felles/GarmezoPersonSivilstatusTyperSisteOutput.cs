namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.SivilstatusTyperSiste"
    /// </summary>
    public enum GarmezoPersonSivilstatusTyperSisteOutput
    {
        /// <summary>
        /// Only two members: SivilstatusType 0 and SisteStatus 1.
        /// </summary>
        SivilstatusType,
        SisteStatus
    }
}
