/*
 * Fetches a person's birthplace from an HTTP API and writes the first returned record's
 * municipality code, municipality name and place name into the form's prefill outputs. The person
 * key is the Garmezo_test_initialer setting or, when that is empty, the result of
 * Helper.EnsureNameWithoutDomain, appended to EposApiBaseUrl. The property grid class edits the
 * prefill's OutputFields list directly.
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
    [CustomField("Garmezo_Hent_Person_FodeSted", typeof(GarmezoPersonFodeStedPropertyGridObject))]
    public class GarmezoPersonFodeStedPrefill : NoInputPrefillIntegrationBase<GarmezoPersonFodeStedOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonFodeStedPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            // An empty or missing setting makes the key come from the helper and the context
            // instead.
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            // EposApiBaseUrl must end with '/' because no separator is added.
            string apiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/FodeSted/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));

                // Parse throws unless the body is a JSON array; an empty array leaves obj null and
                // sets nothing.
                var listObjects = JArray.Parse(response);
                var obj = listObjects.FirstOrDefault();

                if (obj != null)
                {

                    // The keys contain 'ø' and must match the response exactly; a missing key
                    // makes ToString throw on null.
                    this.SetOutputValue(GarmezoPersonFodeStedOutput.FodeKommuneKode, obj["fødeKommuneKode"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFodeStedOutput.FodeKommuneNavn, obj["fødeKommuneNavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonFodeStedOutput.FodeStedNavn, obj["fødeSted"].ToString(), context);

                }

                // The count includes records beyond the first, which are not used.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }

    public class GarmezoPersonFodeStedPropertyGridObject : PropertyGridObjectBase<GarmezoPersonFodeStedPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonFodeStedOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonFodeStedOutput>> OutputFields
        {
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }
}
