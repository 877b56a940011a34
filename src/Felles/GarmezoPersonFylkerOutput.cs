namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.Fylker"
    /// </summary>
    public enum GarmezoPersonFylkerOutput
    {
        /// <summary>
        /// Implicit values follow declaration order from 0, so Fylke is default and reordering
        /// renumbers.
        /// </summary>
        Fylke,
        FylkeNmr,
        FylkeKode,
        FylkeNavn
    }
}
