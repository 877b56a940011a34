namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.FylkesVerv"
    /// </summary>
    public enum GarmezoPersonFylkesVervOutput
    {
        /// <summary>
        /// Same type name exists in the Person namespace; importing both makes references
        /// ambiguous.
        /// </summary>
        FylkesVerv,
        FylkesVervKode,
        FylkesVervNavn
    }
}
