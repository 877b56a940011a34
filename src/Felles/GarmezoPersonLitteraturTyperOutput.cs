namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.LitteraturTyper"
    /// </summary>
    public enum GarmezoPersonLitteraturTyperOutput
    {
        /// <summary>
        /// LittType is 0; inserting a member before LittTypeNavn changes its value from 2.
        /// </summary>
        LittType,
        LittTypeKode,
        LittTypeNavn
    }
}
