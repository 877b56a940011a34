namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.Poststed"
    /// </summary>
    public enum GarmezoPersonPoststedOutput
    {
        /// <summary>
        /// Poststed is 0; PostNummer 1 and PostStedNavn 2 by declaration order.
        /// </summary>
        Poststed,
        PostNummer,
        PostStedNavn
    }
}
