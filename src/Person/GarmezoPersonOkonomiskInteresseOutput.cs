namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.OkonomiskInteresse"
    /// </summary>
    public enum GarmezoPersonOkonomiskInteresseOutput
    {
        /// <summary>
        /// OkonomiskInteresse is 0; Interesse 1 and Tekst 2 follow.
        /// </summary>
        OkonomiskInteresse,
        Interesse,
        Tekst
    }
}
