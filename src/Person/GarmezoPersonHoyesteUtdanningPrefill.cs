/*
 * Fetches a person's highest education from an HTTP API and writes it to the single Utdanning
 * output. The key is the Garmezo_test_initialer setting or, when that is empty, what
 * Helper.EnsureNameWithoutDomain returns for the context; it is appended to EposApiBaseUrl. The
 * property grid class exposes the prefill's OutputFields list for editing.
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
    [CustomField("Garmezo_Hent_Person_HoyesteUtdanning", typeof(GarmezoPersonHoyesteUtdanningPropertyGridObject))]
    public class GarmezoPersonHoyesteUtdanningPrefill : NoInputPrefillIntegrationBase<GarmezoPersonHoyesteUtdanningOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonHoyesteUtdanningPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty value overrides the context-derived key on every call.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            string apiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/HoyesteUtdanning/" + initials;
            
            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // A non-success status throws here, before any output is touched.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));

                var listObjects = JArray.Parse(response);
                // Only the first array element is read; for '[]' this is null and nothing is set.
                var obj = listObjects.FirstOrDefault();

                if (obj != null)
                {

                    // The key 'høyesteUtdanning' must exist in the record, or ToString is called
                    // on null and throws; a JSON null becomes an empty string.
                    this.SetOutputValue(GarmezoPersonHoyesteUtdanningOutput.Utdanning, obj["høyesteUtdanning"].ToString(), context);
                }

                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }

    public class GarmezoPersonHoyesteUtdanningPropertyGridObject : PropertyGridObjectBase<GarmezoPersonHoyesteUtdanningPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonHoyesteUtdanningOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonHoyesteUtdanningOutput>> OutputFields
        {
            // Pass-through: the grid edits the prefill's own list, not a copy.
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }
}
