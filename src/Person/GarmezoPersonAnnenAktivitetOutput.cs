/*
 * Declares nine field identifiers led by AnnenAktivitet, with NsdPersonId and PersonId as distinct
 * members; implicit values run 0 to 8.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.AnnenAktivitet"
    /// </summary>
    public enum GarmezoPersonAnnenAktivitetOutput
    {
        AnnenAktivitet,
        UtdyrkeId,
        NsdPersonId,
        PersonId,
        Type,
        Navn,
        FraAar,
        TilAar,
        Merknad
    }
}
