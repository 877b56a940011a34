namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.Pårørendetyper"
    /// </summary>
    public enum GarmezoPersonPårørendetyperOutput
    {
        /// <summary>
        /// Type is 0 and the default; Paarorendetype is 1 here, not 3.
        /// </summary>
        Type,
        Paarorendetype,
        PaarorendetypeTekst
    }
}
