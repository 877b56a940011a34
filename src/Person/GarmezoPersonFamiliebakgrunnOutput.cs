/*
 * Declares eighteen field identifiers in two parallel halves: nine Far/Fars members, then nine
 * Mor/Mors members in the same order. Each mother member therefore sits nine positions after its
 * father counterpart, for example FarsFornavn 0 and MorsFornavn 9.
 */
namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// Felter for "Garmezo.Person.Familiebakgrunn"
    /// </summary>
    public enum GarmezoPersonFamiliebakgrunnOutput
    {
        FarsFornavn,
        FarsEtternavn,
        FarsStilling,
        FarsOppvekstStilling,
        FarSelvstendig,
        FarPrivat,
        FarOffentlig,
        FarFoedtAar,
        FarDoedAar,
        MorsFornavn,
        MorsEtternavn,
        MorsStilling,
        MorsOppvekstStilling,
        MorSelvstendig,
        MorPrivat,
        MorOffentlig,
        MorFoedtAar,
        MorDoedAar
    }
}
