/*
 * Fetches a person's name, contact and address details from an HTTP API and writes the first
 * returned record's eleven values into the form's prefill outputs. Trigger resolves the person key
 * from the Garmezo_test_initialer setting, falling back to Helper.EnsureNameWithoutDomain with the
 * context when the setting is empty, then GETs EposApiBaseUrl plus the NavninfoEpos path and the
 * key. The property grid class exposes the prefill's OutputFields list so a designer can choose
 * which outputs are filled.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using eDocument.ObjectPicker;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomField("Garmezo_Hent_Person_NavninfoEpos", typeof(GarmezoPersonNavninfoEposPropertyGridObject))]
    public class GarmezoPersonNavninfoEposPrefill : NoInputPrefillIntegrationBase<GarmezoPersonNavninfoEposOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonNavninfoEposPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Any non-empty value here is used instead of the context on every call.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            // No separator is inserted, so the base URL needs a trailing '/'; the key goes in
            // unescaped.
            string apiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/NavninfoEpos/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                // A fixed User-Agent string is sent on each request from this new, per-call
                // client.
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));

                var listObjects = JArray.Parse(response);
                // Only the first element is used; an empty array leaves obj null and no output is
                // written.
                var obj = listObjects.FirstOrDefault();

                if (obj != null)
                {

                    // Output names and JSON keys differ in places, e.g. EpostIntern reads
                    // 'stortingsEpost' and Mobil reads 'mobiltlf'; every key must be present or
                    // ToString on null throws midway.
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.PersonId, obj["personId"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.Fornavn, obj["fornavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.Etternavn, obj["etternavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.FodselsDato, obj["fødselsdato"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.TypePerson, obj["typeperson"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.Adresse, obj["adresse"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.PostNr, obj["postnr"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.EpostIntern, obj["stortingsEpost"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.EpostPrivat, obj["epostprivat"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.Mobil, obj["mobiltlf"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoEposOutput.Fylke, obj["fylke"].ToString(), context);
                }

                // The logged count may exceed one even though only one record was used.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }

    public class GarmezoPersonNavninfoEposPropertyGridObject : PropertyGridObjectBase<GarmezoPersonNavninfoEposPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonNavninfoEposOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonNavninfoEposOutput>> OutputFields
        {
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }
}
