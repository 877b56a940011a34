namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Utdanning"
    /// </summary>
    public enum GarmezoPersonUtdanningOutput
    {
        /// <summary>
        /// Utdanning is 0, the default; Merknad is last at 4.
        /// </summary>
        Utdanning,
        UtdanningStedFag,
        FraAar,
        TilAar,
        Merknad
    }
}
