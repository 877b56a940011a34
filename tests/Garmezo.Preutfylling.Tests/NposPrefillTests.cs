/*
 * Runs the NPOS prefill integrations against JSON files under the Servers fixture's data folder
 * and checks the printed form model. The tables pair an integration name with '|'-joined expected
 * lines, which AssertFilled splits, carrying a row prefix such as "Adresse[0]." onto the lines
 * that follow it. Inputs turns "key=value" strings into the form's input dictionary. The tests
 * cover the ids that pick a data path, test ids that take precedence over real ones, an empty form
 * when there is no id or an AD user is given, reuse of data fetched earlier in the same context,
 * and help lists cached at startup. Two tests hide a data file by renaming it and always rename it
 * back in a finally block, so later tests still find it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using eDocument.Controls;
using Garmezo.Preutfylling.Example;
using Xunit;

namespace Garmezo.Preutfylling.Tests
{
    /// <summary>
    /// The NPOS prefill integrations (J4-J8) over data/npos: Personalia/GlobalPersonId/456 and KandidatId/123,
    /// VervInteresser/1001, Biografi/1001 and Biografi/hjelpelister. Expected lines are separated by '|'; a part
    /// ending in "]." is the row prefix of the parts after it.
    /// </summary>
    [Collection("Servers")]
    public class NposPrefillTests
    {
        private const string GlobalKandidatId = "NPOS_Personalia_GlobalKandidatID_MultipleInput_Obj";
        private const string VervInteresser = "NPOS_VervInteresser_MultipleInput_Obj";

        /// <summary>
        /// All of these are fetched with GlobalPersonId=456. A "Field selected: n" line checks the
        /// value chosen in a choice field, not a text value.
        /// </summary>
        private static readonly (string Name, string Lines)[] Personalia =
        {
            ("NPOS_Personalia_MultipleInput_Obj", "FulltFornavn = Ingrid Marie|Fornavn = Ingrid|Etternavn = Solberg|Foedselsdato = 14.03.1971|Hjemkommunenavn = Bodø|Hjemkommunenummer = 1804|YrkesId selected: 312|Stilling = Rektor|Skriftspraak = Nynorsk"),
            ("NPOS_PersonaliaAdresser_MultipleInput_List", "Adresse[0].|Id = 7101|Gateadresse = Storgata 12|Postnummer = 8006|Poststed = BODØ|Merknad = Bostedsadresse|ErUtenlandsadresse = False|DatoFra = 01.08.2015|DatoTil = 31.12.2030|AdresseTypeId selected: 1|OffentligTypeId selected: 2"),
            ("NPOS_PersonaliaTlfPrivat_MultipleInput_List", "TlfPrivat[0].|Id = 7201|Verdi = 91234567|Merknad = Mobil|KommunikasjonTypeId selected: 3|OffentligTypeId selected: 4|TlfPrivat[1].|Verdi = 75521010|KommunikasjonTypeId selected: 11"),
            ("NPOS_PersonaliaTlfArbeid_MultipleInput_List", "TlfArbeid[0].|Id = 7301|Verdi = 75551200|Merknad = Sentralbord|KommunikasjonTypeId selected: 5|OffentligTypeId selected: 6"),
            ("NPOS_PersonaliaEpostPrivat_MultipleInput_List", "EpostPrivat[0].|Id = 7401|Verdi = ingrid.solberg@online.no|Merknad = Privat|KommunikasjonTypeId selected: 7|OffentligTypeId selected: 8"),
            ("NPOS_PersonaliaEpostArbeid_MultipleInput_List", "EpostArbeid[0].|Id = 7501|Verdi = ingrid.solberg@bodo.kommune.no|Merknad = Jobb|KommunikasjonTypeId selected: 9|OffentligTypeId selected: 10"),
            ("NPOS_PersonaliaPaaroerende_MultipleInput_List", "Paaroerende[0].|PaaroerendeType = Ektefelle|PaaroerendeId = 7601|FornavnPaaroerende = Knut|EtternavnPaaroerende = Hansen|AdressePaaroerende = Sjøgata 3|PostnummerPaaroerende = 8003|PoststedPaaroerende = Bodø sentrum|TlfArbeidPaaroerende = 75501234|TlfPrivatPaaroerende = 99887766|EpostPaaroerende = knut.hansen@gmail.com|MerknadPaaroerende = Varsles først"),
        };

        /// <summary>
        /// All of these are fetched with EmployeeId=1001; "DatoDoed = " with nothing after it
        /// checks that the field is written as empty rather than left out.
        /// </summary>
        private static readonly (string Name, string Lines)[] Biografi =
        {
            ("NPOS_Biografi_Personalia_MultipleInput_Obj", "Etternavn = Hagen|Fornavn = Per|FulltFornavn = Per Olav|FoedekommuneId = 233|Kommunenummer = 1833|Kommunenavn = Rana|FoedestedUtlandet = Kiruna, Sverige|DatoFoedt = 02.05.1968|DatoDoed = "),
            ("NPOS_Biografi_Familiebakgrunn_MultipleInput_Obj", "FarsFornavn = Olav|FarsEtternavn = Hagen|FarFoedtAar = 1938|FarDoedAar = 2011|MorsFornavn = Astrid|MorsEtternavn = Nilsen|MorFoedtAar = 1941|MorDoedAar = 2019|FarsStilling = Smelteverksarbeider|MorsStilling = Hjelpepleier|FarsOppvekstStilling = Gårdbruker|FarsOppvekstStillingtypeId = 3|MorsOppvekstStilling = Fisker|MorsOppvekstStillingtypeId = 4"),
            ("NPOS_BiografiUtdanning_MultipleInput_obj", "HoeyesteFullfoerteUtdanning = Cand.philol."),
            ("NPOS_BiografiUtdanning_MultipleInput_List", "UtdanningRader[0].|Id = 9101|Utdannelse = Cand.philol., Universitetet i Trondheim|DatoFra = 1988|DatoTil = 1994|Tilleggsopplysninger = Hovedfag i historie|Sortering = 1"),
            ("NPOS_BiografiFagbrever_MultipleInput_List", "Fagbrev[0].|Id = 9201|Utdannelse = Fagbrev i elektrofag|DatoFra = 1984|DatoTil = 1987|Tilleggsopplysninger = Mo videregående skole|Sortering = 2"),
            ("NPOS_BiografiLaerlingpraksis_MultipleInput_List", "Laerlingpraksis[0].|Id = 9301|Utdannelse = Lærling ved Mo i Rana Jernverk|DatoFra = 1985|DatoTil = 1986|Tilleggsopplysninger = Elektriker|Sortering = 3"),
            ("NPOS_BiografiPartiverv_MultipleInput_List", "Partiverv[0].|Id = 9401|Partiorgan = Rana Arbeiderparti|Verv = Leder|DatoFra = 1999|DatoTil = 2005|Hovedyrke = Nei|Tilleggsopplysninger = Gjenvalgt 2003|Sortering = 4|PartinivaaId = 15"),
            ("NPOS_BiografiYrker_MultipleInput_List", "Yrker[0].|Id = 9501|Navn = Lektor, Rana videregående skole|DatoFra = 1994|DatoTil = 2009|Tilleggsopplysninger = Historie og samfunnsfag|Sortering = 5|Yrker[1].|Id = 9502|Navn = Rådgiver, Nordland fylkeskommune"),
            ("NPOS_BiografiFrivilligeverv_MultipleInput_List", "Frivilligeverv[0].|Id = 9601|DatoFra = 2001|DatoTil = 2008|Verv = Kasserer|Institusjon = Rana Turlag|Tilleggsopplysninger = Ulønnet|Hovedyrke = Nei|Sortering = 7|OrganisasjonsnivaaId = 16"),
            ("NPOS_BiografiFylkestingverv_MultipleInput_List", "Fylkestingverv[0].|Id = 9701|DatoFra = 2011|DatoTil = 2015|Tilleggsopplysninger = Komité for utdanning|Sortering = 8|FylkeRegionId = 17|FylkestillingstypeId = 18|FylkeInstitusjonId = 19|FylkeKommunePeriodeId = 20"),
            ("NPOS_BiografiKommunestyreVerv_MultipleInput_List", "KommunestyreVerv[0].|Id = 9801|DatoFra = 2003|DatoTil = 2011|Tilleggsopplysninger = Formannskapet|Sortering = 9|KommuneId = 1833|KommunestillingstypeId = 21|KommuneInstitusjonId = 22|FylkeKommunePeriodeId = 23"),
            ("NPOS_BiografiOffentligeverv_MultipleInput_List", "OffentligeVerv[0].|Id = 9901|DatoFra = 2014|DatoTil = 2018|Sted = Mo i Rana|Tilleggsopplysninger = Oppnevnt av departementet|Sortering = 10|OffentligvervnivaaId = 24|OffentligvervtypeId = 25|OffentligutvalgInstitusjon = Helgelandssykehuset HF|Hovedyrke = Ja"),
            ("NPOS_BiografiLitteratur_MultipleInput_List", "Litteratur[0].|Id = 10001|Forfatter = Per Olav Hagen|Tittel = Jernverket og byen|Forlag = Samlaget|Utgiversted = Oslo|UtgivelsesAar = 2006|Tilleggsopplysninger = Lokalhistorie|Sortering = 11|LitteraturbidragtypeId = 26"),
            ("NPOS_BiografiFamilie_MultipleInput_List", "Familie[0].|Id = 10101|DatoFra = 1995|DatoTil = 2023|Fornavn = Liv|Etternavn = Berg|Stilling = Sykepleier|FoedtAar = 1970|Tilleggsopplysninger = Gift 1995|Sortering = 12|FamilieTypeId = 27"),
            ("NPOS_BiografiUtmerkelse_MultipleInput_List", "Utmerkelse[0].|Id = 10201|Medalje = Kongens fortjenstmedalje|UtmerkelseAar = 2020|Tilleggsopplysninger = For innsats i skolen|Sortering = 13"),
            ("NPOS_BiografiAnnenAktivitet_MultipleInput_List", "AnnenAktivitet[0].|Id = 10301|FraAar = 1990|TilAar = 1993|Aktivitet = Redaktør i studentavisa|Tilleggsopplysninger = Under Dusken|Merknad = Deltid|Sortering = 14"),
            ("NPOS_BiografiPartimedlem_MultipleInput_List", "Partimedlem[0].|Id = 10401|PartiId = 28|Partinavn = Arbeiderpartiet|PartiKode = A|DatoFra = 1986|DatoTil = 2022|Merknad = Innmeldt i Rana|Tilleggsopplysninger = AUF fra 1983|Sortering = 15"),
            ("NPOS_BiografiStyreverv_MultipleInput_List", "Styreverv[0].|Id = 10501|DatoFra = 2012|DatoTil = 2016|Institusjon = Helgeland Kraft AS|Tilleggsopplysninger = Varamedlem fra 2010|Sortering = 16|Hovedyrke = Nei|StyrevervtypeId = 29"),
            ("NPOS_BiografiSlektskap_MultipleInput_List", "SlektskapPanel[0].|Id = 10601|Slektskap = Sønnesønn av stortingsrepresentant Ole Hagen|Sortering = 17"),
        };

        /// <summary>
        /// Besides their option lines, these names must equal exactly the set of types marked
        /// InitializeOnStartup (J8). The first entry, Partinivaaer, is the one the cache test uses.
        /// </summary>
        private static readonly (string Name, string Lines)[] HelpLists =
        {
            ("NPOS_BiografiPartinivaaer_MultipleInput_List", "Nivaa options: Lokallag=15; Fylkeslag=32"),
            ("NPOS_BiografiOrganisasjonsnivaaer_MultipleInput_List", "Nivaa options: Lokalt=16"),
            ("NPOS_BiografiOffentligvervnivaaer_MultipleInput_List", "Nivaa options: Regionalt=24"),
            ("NPOS_BiografiOffentligvervtyper_MultipleInput_List", "Type options: Statlig utvalg=25"),
            ("NPOS_BiografiLitteraturbidragtyper_MultipleInput_List", "Bidrag options: Forfatter=26"),
            ("NPOS_Biografikommunestillingstyper_MultipleInput_List", "Stilling options: Ordfører=21; Varaordfører=30"),
            ("NPOS_BiografiFylkestillingstyper_MultipleInput_List", "Stilling options: Fylkesordfører=18"),
            ("NPOS_BiografiPartier_MultipleInput_List", "Navn options: Arbeiderpartiet=28; Senterpartiet=31"),
            ("NPOS_BiografiStillingtyper_MultipleInput_List", "Navn options: Fast ansatt=33"),
            ("NPOS_BiografiUtdannelsestyper_MultipleInput_List", "Type options: Høyere utdanning=34"),
            ("NPOS_BiografiStyrevervtyper_MultipleInput_List", "Type options: Styremedlem=29"),
            ("NPOS_BiografiFamilietyper_MultipleInput_List", "Navn options: Ektefelle=27"),
            ("NPOS_BiografiKommuner_MultipleInput_List", "Navn options: Rana=1833; Bodø=1804"),
            ("NPOS_BiografikommuneInstitusjoner_MultipleInput_List", "Institusjon options: Kommunestyret=22"),
            ("NPOS_BiografiFylkeInstitusjoner_MultipleInput_List", "Institusjon options: Fylkestinget=19"),
            ("NPOS_BiografiFylkekommunePerioder_MultipleInput_List", "Periode options: 2011-2015=20; 2003-2007=23"),
            ("NPOS_BiografiFylkeRegioner_MultipleInput_List", "Navn options: Nordland=17"),
        };

        /// <summary>
        /// Only its Data path is used here, to find the JSON files that the tests rename.
        /// </summary>
        private readonly Servers _servers;

        /// <summary>
        /// xUnit passes in the Servers instance shared by the "Servers" collection.
        /// </summary>
        public NposPrefillTests(Servers servers) => _servers = servers;

        [Fact]
        public void J4_PersonaliaFillsPersonFieldsAndContactTables()
        {
            // Each integration gets its own prefill with GlobalPersonId as the only input.
            foreach (var (name, lines) in Personalia)
                AssertFilled(Servers.Prefill(name, Inputs("GlobalPersonId=456")), name, lines);
        }

        [Fact]
        public void J5_GlobalKandidatIdFillsTheIdOfTheSignedInUser()
        {
            // The id argument has two '|'-separated parts. With both filled, the output holds
            // GlobalPersonId G456; with the second part empty, it still holds KandidatId K123.
            Assert.Contains("GlobalPersonId = G456", Lines(Servers.Prefill(GlobalKandidatId, id: "K123|G456")));
            Assert.Contains("KandidatId = K123", Lines(Servers.Prefill(GlobalKandidatId, id: "K123|")));
        }

        [Fact]
        public void J6_VervInteresserFillsOnlyTheChosenType()
        {
            // The expected text has no "]." part, so these lines must be printed without a row
            // prefix. InteresseTypeId selected: 2 matches the TypeVerv=2 input, and Id 8102 is the
            // entry of that type.
            AssertFilled(Servers.Prefill(VervInteresser, Inputs("EmployeeId=1001", "TypeVerv=2")), VervInteresser,
                "Id = 8102|Paragraf = § 2 nr. 4|InteresseTypeId selected: 2|InteresseTypeBeskrivelse = Lønnet stilling eller oppdrag|InteresseTypeNavn = Stilling|Beskrivelse = Lektor ved Rana videregående skole");
        }

        [Fact]
        public void J7_BiografiFillsBiographyFieldsAndTables()
        {
            foreach (var (name, lines) in Biografi)
                AssertFilled(Servers.Prefill(name, Inputs("EmployeeId=1001")), name, lines);
        }

        [Fact]
        public void J8_HelpListsAreLoadedAtStartAndFillOptions()
        {
            // Every type marked InitializeOnStartup must also carry CustomFieldAttribute;
            // otherwise GetCustomAttribute returns null and reading Name throws.
            var atStartup = Program.Library.GetTypes().Where(t => t.GetCustomAttribute<InitializeOnStartupAttribute>() != null)
                .Select(t => t.GetCustomAttribute<CustomFieldAttribute>().Name);
            // The two sets are compared as sorted lists, so a help list loaded at start without a
            // row in HelpLists, or the other way round, fails this test.
            Assert.Equal(HelpLists.Select(h => h.Name).OrderBy(n => n), atStartup.OrderBy(n => n));
            // Help lists need no id, so they are prefilled with no inputs and no user.
            foreach (var (name, lines) in HelpLists)
                AssertFilled(Servers.Prefill(name), name, lines);
        }

        /// <summary>
        /// Row 1: with both real ids given, the GlobalPersonId data (456) is used. Rows 2 and 3: a
        /// test id decides both the data and the path, although its real id points to nothing. Row
        /// 4 and the rows after it: TestKandidatId beats a real GlobalPersonId, so the ids come out
        /// as 1101 and so on from candidate 123, not 7101 from 456. The last two rows do the same
        /// with TestEmployeeId.
        /// </summary>
        [Fact]
        public void TestIdsOverrideRealIdsAndChooseThePath()
        {
            // No data stands behind id 999/998/9999: fetching by it would fail.
            foreach (var (name, inputs, line) in new[]
            {
                ("NPOS_Personalia_MultipleInput_Obj", "GlobalPersonId=456|KandidatId=123", "Fornavn = Ingrid"),
                ("NPOS_Personalia_MultipleInput_Obj", "KandidatId=999|TestKandidatId=123", "Fornavn = Kari"),
                ("NPOS_Personalia_MultipleInput_Obj", "KandidatId=998|TestGlobalPersonId=456", "Fornavn = Ingrid"),
                ("NPOS_Personalia_MultipleInput_Obj", "GlobalPersonId=456|TestKandidatId=123", "Fornavn = Kari"),
                ("NPOS_PersonaliaAdresser_MultipleInput_List", "GlobalPersonId=456|TestKandidatId=123", "Adresse[0].Id = 1101"),
                ("NPOS_PersonaliaTlfPrivat_MultipleInput_List", "GlobalPersonId=456|TestKandidatId=123", "TlfPrivat[0].Id = 1201"),
                ("NPOS_PersonaliaTlfArbeid_MultipleInput_List", "GlobalPersonId=456|TestKandidatId=123", "TlfArbeid[0].Id = 1301"),
                ("NPOS_PersonaliaEpostPrivat_MultipleInput_List", "GlobalPersonId=456|TestKandidatId=123", "EpostPrivat[0].Id = 1401"),
                ("NPOS_PersonaliaEpostArbeid_MultipleInput_List", "GlobalPersonId=456|TestKandidatId=123", "EpostArbeid[0].Id = 1501"),
                ("NPOS_PersonaliaPaaroerende_MultipleInput_List", "GlobalPersonId=456|TestKandidatId=123", "Paaroerende[0].PaaroerendeId = 1601"),
                ("NPOS_BiografiYrker_MultipleInput_List", "EmployeeId=9999|TestEmployeeId=1001", "Yrker[0].Id = 9501"),
                (VervInteresser, "EmployeeId=9999|TestEmployeeId=1001|TypeVerv=2", "Id = 8102"),
            })
                AssertFilled(Servers.Prefill(name, Inputs(inputs.Split('|'))), name + " " + inputs, line);
        }

        [Fact]
        public void NothingIsFilledWithoutAnIdNorForAnAdUser()
        {
            // With no inputs and no user, every id-bound integration must print nothing.
            // Assert.True is used so that the failure message names the integration.
            foreach (var name in Personalia.Concat(Biografi).Select(p => p.Name).Concat(new[] { VervInteresser, GlobalKandidatId }))
                Assert.True(Servers.Prefill(name) == "", name + " filled a form without an id");
            // This is the same id that fills GlobalPersonId in J5, but when a domain user is set
            // the form stays empty.
            Assert.Equal("", Servers.Prefill(GlobalKandidatId, user: @"ORG\abc", id: "K123|G456"));
        }

        [Fact]
        public void ASecondIntegrationOnTheSameFormUsesTheDataAlreadyFetched()
        {
            // Each tuple gives an integration that fetches a file, a second integration over the
            // same data, the input, the file to hide and a line the second integration must still
            // produce.
            foreach (var (first, second, input, file, line) in new[]
            {
                ("NPOS_Personalia_MultipleInput_Obj", "NPOS_PersonaliaTlfArbeid_MultipleInput_List", "GlobalPersonId=456", "Personalia/GlobalPersonId/456", "TlfArbeid[0].Verdi = 75551200"),
                ("NPOS_Biografi_Personalia_MultipleInput_Obj", "NPOS_BiografiSlektskap_MultipleInput_List", "EmployeeId=1001", "Biografi/1001", "SlektskapPanel[0].Id = 10601"),
            })
            {
                // One context serves both triggers, so the second one can see what the first one
                // stored.
                var context = Program.NewContext(Inputs(input), null, null);
                Program.Trigger(Program.CreateIntegration(first), context);
                var path = Path.Combine(_servers.Data, "npos", file + ".json");
                // With the JSON file renamed, a fresh fetch would fail, so the second integration
                // can succeed only from data it already has. The finally block moves the file back
                // even if that trigger throws.
                File.Move(path, path + ".away");
                try
                {
                    Program.Trigger(Program.CreateIntegration(second), context);
                }
                finally
                {
                    File.Move(path + ".away", path);
                }
                // The assertion runs after the file is restored, so a failure here never leaves
                // the file hidden.
                AssertFilled(Program.Print(context.Model), second, line);
            }
        }

        [Fact]
        public void HelpListsLoadedAtStartAreServedFromTheCache()
        {
            // Polls every 50 ms for up to 30 seconds until the startup loading has put
            // Partinivaaer into the cache; the assert below then reports a clear message if it
            // never arrived.
            var until = DateTime.UtcNow.AddSeconds(30);
            while (!Cached("Partinivaaer") && DateTime.UtcNow < until)
                Thread.Sleep(50);
            Assert.True(Cached("Partinivaaer"), "The help lists were not loaded at start");
            // With hjelpelister.json hidden, the Partinivaaer options can only come from the
            // cache.
            var path = Path.Combine(_servers.Data, "npos", "Biografi", "hjelpelister.json");
            File.Move(path, path + ".away");
            try
            {
                AssertFilled(Servers.Prefill(HelpLists[0].Name), HelpLists[0].Name, HelpLists[0].Lines);
            }
            finally
            {
                File.Move(path + ".away", path);
            }
        }

        /// <summary>MemoryCache.Default.Contains(key); the test project does not reference System.Runtime.Caching.</summary>
        private static bool Cached(string key)
        {
            // With throwOnError true, a missing assembly or type throws here instead of returning
            // null.
            var memoryCache = Type.GetType("System.Runtime.Caching.MemoryCache, System.Runtime.Caching, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", true);
            var cache = memoryCache.GetProperty("Default").GetValue(null);
            // The second argument is the region name, which is null for MemoryCache.Default.
            return (bool)memoryCache.GetMethod("Contains").Invoke(cache, new object[] { key, null });
        }

        /// <summary>
        /// Each pair is split at '='. p[1] is the text up to any second '=', and a repeated key
        /// makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> Inputs(params string[] pairs) =>
            pairs.Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);

        /// <summary>
        /// Unlike the Epos helper, this keeps empty lines and only strips the '\r' of CRLF endings.
        /// </summary>
        private static List<string> Lines(string printed) => printed.Split('\n').Select(l => l.TrimEnd('\r')).ToList();

        /// <summary>
        /// Example: "Adresse[0].|Id = 7101|Gateadresse = Storgata 12" checks for "Adresse[0].Id =
        /// 7101" and "Adresse[0].Gateadresse = Storgata 12". A later "TlfPrivat[1]." part replaces
        /// the prefix for the parts after it.
        /// </summary>
        private static void AssertFilled(string printed, string name, string expected)
        {
            var lines = Lines(printed);
            // Parts that come before any "]." part are matched as whole lines with no prefix.
            var prefix = "";
            foreach (var line in expected.Split('|'))
            {
                // A part ending in "]." is never checked itself; it only sets the prefix for the
                // parts after it.
                if (line.EndsWith("]."))
                    prefix = line;
                else
                    Assert.True(lines.Contains(prefix + line), name + " gave no line \"" + prefix + line + "\" in:\n" + printed);
            }
        }
    }
}
