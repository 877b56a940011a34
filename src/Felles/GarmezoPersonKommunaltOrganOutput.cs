namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.KommunaltOrgan"
    /// </summary>
    public enum GarmezoPersonKommunaltOrganOutput
    {
        /// <summary>
        /// Values run 0 to 2 in declaration order; appending keeps existing numbers.
        /// </summary>
        KomOrgan,
        KomOrganKode,
        KomOrganNavn
    }
}
