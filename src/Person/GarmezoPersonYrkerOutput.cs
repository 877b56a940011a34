namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Yrker"
    /// </summary>
    public enum GarmezoPersonYrkerOutput
    {
        /// <summary>
        /// Yrke is 0, so default(GarmezoPersonYrkerOutput) equals Yrke.
        /// </summary>
        Yrke,
        YrkeNavn,
        FraAar,
        TilAar,
        Merknad
    }
}
