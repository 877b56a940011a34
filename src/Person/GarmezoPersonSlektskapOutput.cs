namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Slektskap"
    /// </summary>
    public enum GarmezoPersonSlektskapOutput
    {
        /// <summary>
        /// Sole member with value 0, so default equals SlektskapTekst.
        /// </summary>
        SlektskapTekst
    }
}
