namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Barn"
    /// </summary>
    public enum GarmezoPersonBarnOutput
    {
        /// <summary>
        /// Barn is 0; reordering would renumber Id through Merknad (1 to 5).
        /// </summary>
        Barn,
        Id,
        Navn,
        FoedtAar,
        DoedAar,
        Merknad
    }
}
