/*
 * Checks the Garmezo prefill integrations by running each one for the user ORG\abc against fixed
 * server data and looking for expected "Field = value" lines in the printed form model. The three
 * table-driven facts go through AssertEach, which first proves that the dictionary names exactly
 * the integrations registered under a prefix, so an integration with no expectations fails the
 * test. Rows builds the two-row expectation used for most list outputs. The unmapped-output test
 * builds an integration itself, strips one output mapping by reflection and triggers it directly.
 * The initials test edits the in-memory app settings and restores them in a finally block, and the
 * "Servers" collection keeps these tests from running in parallel with the other tests in that
 * collection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Garmezo.Preutfylling.Example;
using Xunit;

namespace Garmezo.Preutfylling.Tests
{
    /// <summary>J1, J2, J3 and J14 over the API stand-in's data/epos (and data/npos/Personalia/yrker), user ORG\abc.</summary>
    [Collection("Servers")]
    public class EposPrefillTests
    {
        /// <summary>
        /// Logon name passed as the user of every prefill here; the initials test shows that, while
        /// Garmezo_test_initialer is empty, data is picked by this name.
        /// </summary>
        private const string User = @"ORG\abc";

        /// <summary>
        /// These are single-record integrations, so the expected lines carry no row index; each
        /// listed line must appear in the output, but the output may hold more lines than are
        /// listed.
        /// </summary>
        [Fact]
        public void HentPersonFillsThePersonsFields() => AssertEach("Garmezo_Hent_Person_", new Dictionary<string, string[]>
        {
            ["Garmezo_Hent_Person_Personalia"] = new[] { "Fornavn = Kari", "FodselsDato = 1975-03-14", "PostSted = TRONDHEIM", "EpostArbeid = kari.nordmann@skole.no" },
            ["Garmezo_Hent_Person_Familiebakgrunn"] = new[] { "FarsFornavn = Ola", "MorsOppvekstStilling = Lærer", "MorDoedAar = 2018" },
            ["Garmezo_Hent_Person_FodeSted"] = new[] { "FodeKommuneKode = 1804", "FodeKommuneNavn = Bodø", "FodeStedNavn = Nordlandssykehuset" },
            ["Garmezo_Hent_Person_HoyesteUtdanning"] = new[] { "Utdanning = Cand.philol." },
            ["Garmezo_Hent_Person_NavninfoEpos"] = new[] { "EpostIntern = kari.nordmann@stortinget.no", "EpostPrivat = kari.privat@nordmann.no", "Fylke = Trøndelag" },
            ["Garmezo_Hent_Person_NavninfoKandidat"] = new[] { "Etternavn = Nordmann-Kandidat", "Epost = kari@kandidat.no", "Mobil = 93456789" },
            ["Garmezo_Hent_Person_SivilstatusSiste"] = new[] { "SisteSivilstatus = Gift", "Nr = 2", "SivilStatusId = 77" },
            ["Garmezo_Hent_Person_Slektskap"] = new[] { "SlektskapTekst = Datter av stortingsrepresentant Ola Nordmann" },
        });

        /// <summary>Two rows each; where the code sorts on "sortering" the data gives them in reverse.</summary>
        [Fact]
        public void ListPersonFillsTablesInOrder() => AssertEach("Garmezo_List_Person_", new Dictionary<string, string[]>
        {
            ["Garmezo_List_Person_AdministrativtVerv"] = Rows("AdministrativtVerv", "Verv", "Dekan", "Styreleder"),
            ["Garmezo_List_Person_AnnenAktivitet"] = Rows("AnnenAktivitet", "Navn", "Rosenborg BK", "Røde Kors"),
            ["Garmezo_List_Person_Barn"] = Rows("Barn", "Navn", "Per Nordmann", "Siri Nordmann"),
            ["Garmezo_List_Person_Fagbrev"] = Rows("Fagbrev", "FagbrevNavn", "Elektriker", "Tømrer"),
            ["Garmezo_List_Person_KommunaleVerv"] = Rows("KommunaltVerv", "VervNavn", "Bystyremedlem", "Fylkestingsmedlem"),
            ["Garmezo_List_Person_Litteratur"] = Rows("Litteratur", "Tittel", "Fjordens politikk", "Skolen i distriktene"),
            ["Garmezo_List_Person_Lærling"] = Rows("Lærling", "Utdanning", "Kokk", "Rørlegger"),
            ["Garmezo_List_Person_OffentligVerv"] = Rows("Yrke", "Nemd", "Skatteutvalget", "Klagenemnda"),
            ["Garmezo_List_Person_OkonomiskInteresse"] = Rows("OkonomiskInteresse", "Tekst", "Equinor ASA", "Hytte på Oppdal"),
            ["Garmezo_List_Person_OrgVerv"] = Rows("OrgVerv", "Institusjon", "Norsk Folkehjelp", "Utdanningsforbundet"),
            ["Garmezo_List_Person_PartiVerv"] = Rows("PartiVerv", "Verv", "Sekretær", "Fylkesleder"),
            ["Garmezo_List_Person_Partiskifte"] = Rows("PartiSkifte", "Parti", "Senterpartiet", "Venstre"),
            ["Garmezo_List_Person_PolitiskRaadgivere"] = Rows("PolitiskRaadgiver", "DepNavn", "Kunnskapsdepartementet", "Finansdepartementet"),
            ["Garmezo_List_Person_Pårørende"] = Rows("Pårørende", "PaarorendeTypeTekst", "Ektefelle", "Forelder"),
            ["Garmezo_List_Person_Sivilstatus"] = Rows("Sivilstatus", "InnStatus", "Samboer", "Gift"),
            ["Garmezo_List_Person_StillingFørValg"] = Rows("StillingForValg", "OrgNavn", "Heimdal vgs", "Nordmann Konsult AS"),
            ["Garmezo_List_Person_Utdanning"] = Rows("Utdanning", "UtdanningStedFag", "Bodø videregående skole", "NTNU, lektorutdanning"),
            ["Garmezo_List_Person_Utmerkelser"] = Rows("Utmerkelse", "Navn", "Årets lærer", "Kongens fortjenstmedalje"),
            ["Garmezo_List_Person_Yrker"] = Rows("Yrke", "YrkeNavn", "Adjunkt", "Rektor"),
        });

        /// <summary>
        /// Most lookup tables are checked through Rows. Fylker, HistoriskKommune and Kommuner check
        /// different fields per row, so their lines are written out in full. Yrker fills the
        /// options of a choice field, printed as "Field options: text=value; ...", rather than
        /// table rows.
        /// </summary>
        [Fact]
        public void FellesFillsLookupTablesAndOptions() => AssertEach("Garmezo_Felles_", new Dictionary<string, string[]>
        {
            ["Garmezo_Felles_Departementer"] = Rows("Departement", "DepNavn", "Kunnskapsdepartementet", "Administrasjonsdepartementet"),
            ["Garmezo_Felles_Fylker"] = new[] { "Fylke[0].FylkeNmr = 50", "Fylke[0].FylkeNavn = Trøndelag", "Fylke[1].FylkeKode = NOR" },
            ["Garmezo_Felles_FylkesOrgan"] = Rows("FylkesOrgan", "FylkesOrganNavn", "Fylkestinget", "Fylkesutvalget"),
            ["Garmezo_Felles_FylkesVerv"] = Rows("FylkesVerv", "FylkesVervNavn", "Fylkesordfører", "Fylkesråd"),
            ["Garmezo_Felles_HistoriskKommune"] = new[] { "HistoriskKommune[0].KommuneNavn = Trondheim", "HistoriskKommune[0].FylkeNavn = Sør-Trøndelag", "HistoriskKommune[1].KommuneNavn = Steinkjer", "HistoriskKommune[1].FylkeNavn = Nord-Trøndelag" },
            ["Garmezo_Felles_KommunalPeriode"] = Rows("KomPeriode", "KomPeriodeTekst", "2015-2019", "2019-2023"),
            ["Garmezo_Felles_KommunaltOrgan"] = Rows("KomOrgan", "KomOrganNavn", "Bystyret", "Formannskapet"),
            ["Garmezo_Felles_KommunaltVerv"] = Rows("KomVerv", "KomVervNavn", "Ordfører", "Varaordfører"),
            ["Garmezo_Felles_Kommuner"] = new[] { "Kommune[0].KommuneNavn = Trondheim", "Kommune[0].FylkeNavn = Trøndelag", "Kommune[1].KommuneNavn = Bodø", "Kommune[1].FylkeNavn = Nordland" },
            ["Garmezo_Felles_LitteraturTyper"] = Rows("LittType", "LittTypeNavn", "Bok", "Artikkel"),
            ["Garmezo_Felles_OffentligUtvalg"] = Rows("OffentligUtvalg", "OffentligUtvalgNavn", "Skatteutvalget", "Fremtidige kompetansebehov"),
            ["Garmezo_Felles_OffentligVerv"] = Rows("OffentligVerv", "Verv", "Medlem", "Varamedlem"),
            ["Garmezo_Felles_OffentligVervNivaa"] = Rows("OffentligVervNivaa", "OffentligVervNivaaNavn", "Statlig", "Fylkeskommunalt"),
            ["Garmezo_Felles_OkonomiskeInteresser"] = Rows("OkonomiskeInteresse", "InteresseTekst", "Aksjer over 10 000 kr", "Fast eiendom i næring"),
            ["Garmezo_Felles_OrgVervNivaa"] = Rows("OrgNivaa", "OrgNivaaNavn", "Lokalt", "Nasjonalt"),
            ["Garmezo_Felles_Partinivå"] = Rows("Partinivå", "PartiNivaaNavn", "Lokallag", "Fylkeslag"),
            ["Garmezo_Felles_Poststed"] = Rows("Poststed", "PostStedNavn", "OSLO", "TRONDHEIM"),
            ["Garmezo_Felles_Pårørendetyper"] = Rows("Type", "Paarorendetype", "Ektefelle", "Barn"),
            ["Garmezo_Felles_SivilstatusTyperInn"] = Rows("SivilstatusType", "Innstatus", "Gift", "Samboer"),
            ["Garmezo_Felles_SivilstatusTyperSiste"] = Rows("SivilstatusType", "SisteStatus", "Enke/enkemann", "Separert"),
            ["Garmezo_Felles_SivilstatusTyperUt"] = Rows("SivilstatusType", "Visning", "Skilt fra", "Død i"),
            ["Garmezo_Felles_StillingsTyper"] = Rows("StillingsType", "StillingsTypeNavn", "Ansatt", "Selvstendig næringsdrivende"),
            ["Garmezo_Felles_Yrker"] = new[] { "Yrke options: Lektor=2320; Sykepleier=2221" },
            ["Garmezo_Felles_Yrketyper"] = Rows("Yrketype", "YrkeTypeNavn", "Undervisning", "Helse"),
        });

        /// <summary>J14: an output the designer did not map is not written, and AddRow gives no row for an unmapped table.</summary>
        [Fact]
        public void UnmappedOutputLeavesTheFormUntouched()
        {
            // Fylker writes only to the Fylke table, so once that mapping is removed the printed
            // model must be empty: no row was added and nothing else was written.
            Assert.Equal("", RunUnmapped("Garmezo_Felles_Fylker", "Fylke"));

            // Personalia, with only its Etternavn mapping removed, still fills the other fields;
            // the last assertion checks that no Etternavn line is printed at all.
            var lines = Lines(RunUnmapped("Garmezo_Hent_Person_Personalia", "Etternavn"));
            Assert.Contains("Fornavn = Kari", lines);
            Assert.Contains("PostNr = 7011", lines);
            Assert.DoesNotContain(lines, line => line.StartsWith("Etternavn "));
        }

        /// <summary>A non-empty Garmezo_test_initialer wins over the logon name (ORG\abc); only data/epos/SkjemaData/Person/Yrker/xyz exists.</summary>
        [Fact]
        public void TestInitialsSettingWinsOverLogonName()
        {
            // The setting is process-wide, so it is set just before the prefill and cleared in the
            // finally block; otherwise every later test would read xyz's data instead of using the
            // logon name.
            SetTestInitials("xyz");
            try
            {
                // Only the YrkeNavn lines are kept, so Assert.Equal proves there is exactly one
                // row, the one from xyz's data, and none from the data of abc.
                Assert.Equal(new[] { "Yrke[0].YrkeNavn = Fisker" }, Lines(Servers.Prefill("Garmezo_List_Person_Yrker", user: User)).Where(l => l.Contains(".YrkeNavn ")));
            }
            finally
            {
                SetTestInitials("");
            }
        }

        /// <summary>
        /// Example: Rows("Fagbrev", "FagbrevNavn", "Elektriker", "Tømrer") gives
        /// "Fagbrev[0].FagbrevNavn = Elektriker" and "Fagbrev[1].FagbrevNavn = Tømrer".
        /// </summary>
        private static string[] Rows(string table, string field, string first, string second) =>
            new[] { $"{table}[0].{field} = {first}", $"{table}[1].{field} = {second}" };

        /// <summary>
        /// Splitting on both '\r' and '\n' and dropping empty entries means CRLF output yields
        /// neither blank lines nor a trailing '\r' on any line.
        /// </summary>
        private static string[] Lines(string output) => output.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Runs every integration whose name starts with the prefix (all of them must be listed) and looks for the given lines.</summary>
        private static void AssertEach(string prefix, Dictionary<string, string[]> expected)
        {
            // Sorted key lists are compared before any prefill runs, so a missing or extra
            // expectation fails at once with both lists shown.
            Assert.Equal(Program.Integrations().Keys.Where(k => k.StartsWith(prefix)).OrderBy(k => k), expected.Keys.OrderBy(k => k));
            foreach (var integration in expected)
            {
                // Only the user is passed and no form inputs, so every integration here must find
                // its data through the user alone.
                var output = Servers.Prefill(integration.Key, user: User);
                // On failure the message holds the integration name, the missing line and the
                // whole printed output.
                foreach (var line in integration.Value)
                    Assert.True(Lines(output).Contains(line), $"{integration.Key}: no line '{line}' in:\n{output}");
            }
        }

        /// <summary>
        /// Goes around Servers.Prefill so that the integration instance whose mappings were changed
        /// is the one that gets triggered.
        /// </summary>
        private static string RunUnmapped(string name, string output)
        {
            var integration = Program.CreateIntegration(name);
            // OutputFields is read by reflection as a plain IList, and each mapping's Output
            // property is compared as a string.
            var fields = (IList)integration.GetType().GetProperty("OutputFields").GetValue(integration);
            // Single throws unless exactly one mapping has the given Output name, so a misspelt
            // name fails here rather than passing silently.
            fields.Remove(fields.Cast<object>().Single(f => f.GetType().GetProperty("Output").GetValue(f).ToString() == output));
            // A fresh context with no inputs and the same user; its Model is what Print renders
            // after the trigger.
            var context = Program.NewContext(new Dictionary<string, string>(), User, null);
            Program.Trigger(integration, context);
            return Program.Print(context.Model);
        }

        /// <summary>
        /// Sets Garmezo_test_initialer on the configuration the process reads (for ConfigurationManager.AppSettings and,
        /// under Mono, WebConfigurationManager.AppSettings, which gives the same). Not by Configuration.Save() and
        /// RefreshSection: under Mono 6.8, once System.Web is loaded, Save makes it swap in its web configuration system,
        /// after which AppSettings is empty for the rest of the run, and RefreshSection does nothing.
        /// </summary>
        private static void SetTestInitials(string value)
        {
            // Both properties are non-public. If either is absent, GetProperty returns null and
            // the following GetValue throws, so the test fails here instead of running with
            // unchanged settings.
            var system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            // The indexer gives null for a key that App.config does not declare, so this line
            // needs Garmezo_test_initialer to be present there.
            config.AppSettings.Settings["Garmezo_test_initialer"].Value = value;
        }
    }
}
