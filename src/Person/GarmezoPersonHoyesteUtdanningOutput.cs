namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.HoyesteUtdanning"
    /// </summary>
    public enum GarmezoPersonHoyesteUtdanningOutput
    {
        /// <summary>
        /// Sole member with value 0, so any default instance already equals Utdanning.
        /// </summary>
        Utdanning
    }
}
