namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Fagbrev"
    /// </summary>
    public enum GarmezoPersonFagbrevOutput
    {
        /// <summary>
        /// Fagbrev is 0, the default; Aar is 3 and Merknad 4.
        /// </summary>
        Fagbrev,
        UtdyrkeId,
        FagbrevNavn,
        Aar,
        Merknad
    }
}
