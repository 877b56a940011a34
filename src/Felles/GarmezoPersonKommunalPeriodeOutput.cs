/*
 * Declares five field identifiers led by KomPeriode; without explicit values they number 0 to 4,
 * so reordering changes each number.
 */
namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Felter for "Garmezo.Person.KommunalPeriode"
    /// </summary>
    public enum GarmezoPersonKommunalPeriodeOutput
    {
        KomPeriode,
        KomPeriodeKode,
        KomPeriodeTekst,
        FraÅr,
        TilÅr
    }
}
