namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.OffentligUtvalg"
    /// </summary>
    public enum GarmezoPersonOffentligUtvalgOutput
    {
        /// <summary>
        /// OffentligUtvalg is 0; OffentligUtvalgNmr 1 and OffentligUtvalgNavn 2 follow declaration
        /// order.
        /// </summary>
        OffentligUtvalg,
        OffentligUtvalgNmr,
        OffentligUtvalgNavn
    }
}
