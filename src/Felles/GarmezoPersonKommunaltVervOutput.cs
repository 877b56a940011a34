namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.KommunaltVerv"
    /// </summary>
    public enum GarmezoPersonKommunaltVervOutput
    {
        /// <summary>
        /// KomVerv is value 0 and therefore the enum's default value.
        /// </summary>
        KomVerv,
        KomVervKode,
        KomVervNavn
    }
}
