namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.Kommuner"
    /// </summary>
    public enum GarmezoPersonKommunerOutput
    {
        /// <summary>
        /// This is the list member that rows are added under. The others are per-row values.
        /// </summary>
        Kommune,
        KommuneKode,
        KommuneNavn,
        FylkeNavn
    }
}
