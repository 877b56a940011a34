namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Utmerkelser"
    /// </summary>
    public enum GarmezoPersonUtmerkelserOutput
    {
        /// <summary>
        /// Utmerkelse is 0; Navn 1, FraAar 2, TilAar 3, Merknad 4.
        /// </summary>
        Utmerkelse,
        Navn,
        FraAar,
        TilAar,
        Merknad
    }
}
