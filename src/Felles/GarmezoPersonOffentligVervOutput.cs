namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.OffentligVerv"
    /// </summary>
    public enum GarmezoPersonOffentligVervOutput
    {
        /// <summary>
        /// Person also declares GarmezoPersonOffentligVervOutput, where Verv is 4 rather than 1.
        /// </summary>
        OffentligVerv,
        Verv
    }
}
