namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Lærling"
    /// </summary>
    public enum GarmezoPersonLærlingOutput
    {
        /// <summary>
        /// Name uses æ; Lærling is 0 and the enum's default.
        /// </summary>
        Lærling,
        Utdanning,
        FraAar,
        TilAar,
        Merknad
    }
}
