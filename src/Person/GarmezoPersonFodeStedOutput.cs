namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.FodeSted"
    /// </summary>
    public enum GarmezoPersonFodeStedOutput
    {
        /// <summary>
        /// FodeKommuneKode is 0, so an unset value reads as it.
        /// </summary>
        FodeKommuneKode,
        FodeKommuneNavn,
        FodeStedNavn
    }
}
