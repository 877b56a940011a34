/*
 * Fetches a person's family background from an HTTP API and copies the first returned record's
 * father and mother fields into the form's prefill outputs. Trigger takes the person key from the
 * Garmezo_test_initialer app setting, or from Helper.EnsureNameWithoutDomain when that setting is
 * empty, and appends it to EposApiBaseUrl. The property grid class lets a designer pick which
 * outputs are filled by reading and writing the prefill's own OutputFields list.
 */
using eDocument.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Logging;
using eDocument.Integration.Prefill;
using System.Web.Configuration;
using System.Web;
using System.ComponentModel;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomField("Garmezo_Hent_Person_Familiebakgrunn", typeof(GarmezoPersonFamiliebakgrunnPropertyGridObject))]
    public class GarmezoPersonFamiliebakgrunnPrefill : NoInputPrefillIntegrationBase<GarmezoPersonFamiliebakgrunnOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonFamiliebakgrunnPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty setting overrides the context on every call, so each request then
            // fetches the same person.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                // Reached only when the setting is null or empty; the helper gets that empty value
                // plus the context, and its result becomes the key.
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            // Plain concatenation adds no separator, so EposApiBaseUrl must end with '/'; the key
            // is appended unescaped as the last path segment.
            string apiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/FamilieBakgrunn/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // GetStringAsync throws on a non-success status, so no output is set and the
                // exception leaves Trigger.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));

                // Parse throws unless the body is a JSON array; for '[]' FirstOrDefault gives null
                // and every output is skipped.
                var listObjects = JArray.Parse(response);
                var obj = listObjects.FirstOrDefault();

                if (obj != null)
                {

                    // A key absent from the record makes the indexer return null and ToString
                    // throw, stopping the later assignments; a JSON null instead becomes an empty
                    // string. Keys must match case exactly.
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarsFornavn, obj["farsFornavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarsEtternavn, obj["farsEtternavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarsStilling, obj["farsStilling"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarsOppvekstStilling, obj["farsOppvekstStilling"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarSelvstendig, obj["farSelvstendig"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarPrivat, obj["farPrivat"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarOffentlig, obj["farOffentlig"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarFoedtAar, obj["farFoedtAar"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.FarDoedAar, obj["farDoedAar"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorsFornavn, obj["morsFornavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorsEtternavn, obj["morsEtternavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorsStilling, obj["morsStilling"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorsOppvekstStilling, obj["morsOppvekstStilling"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorSelvstendig, obj["morSelvstendig"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorPrivat, obj["morPrivat"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorOffentlig, obj["morOffentlig"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorFoedtAar, obj["morFoedtAar"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFamiliebakgrunnOutput.MorDoedAar, obj["morDoedAar"].ToString(), context);
                }

                // Count includes array elements after the first, which were ignored.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }

    /// <summary>
    /// Getter and setter pass straight through, so grid edits change the prefill's list itself.
    /// </summary>
    public class GarmezoPersonFamiliebakgrunnPropertyGridObject : PropertyGridObjectBase<GarmezoPersonFamiliebakgrunnPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonFamiliebakgrunnOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonFamiliebakgrunnOutput>> OutputFields
        {
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }
}
