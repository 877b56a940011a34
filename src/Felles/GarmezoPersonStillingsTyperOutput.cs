namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.StillingsTyper"
    /// </summary>
    public enum GarmezoPersonStillingsTyperOutput
    {
        /// <summary>
        /// StillingsType is 0; inserting above StillingsTypeNavn shifts it from 2.
        /// </summary>
        StillingsType,
        StillingsTypeKode,
        StillingsTypeNavn
    }
}
