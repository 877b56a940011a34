namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.Partinivå"
    /// </summary>
    public enum GarmezoPersonPartinivåOutput
    {
        /// <summary>
        /// Name uses å; PartiNivaaKode and PartiNivaaNavn spell it aa instead.
        /// </summary>
        Partinivå,
        PartiNivaaKode,
        PartiNivaaNavn
    }
}
