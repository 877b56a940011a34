/*
 * Fetches a candidate's name and contact details from an HTTP API and writes the first returned
 * record's seven values into the form's prefill outputs. The key is the Garmezo_test_initialer
 * setting or, when that is empty, the helper's result for the context, appended to EposApiBaseUrl.
 * The property grid class reads and writes the prefill's OutputFields list directly.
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
    [CustomField("Garmezo_Hent_Person_NavninfoKandidat", typeof(GarmezoPersonNavninfoKandidatPropertyGridObject))]
    public class GarmezoPersonNavninfoKandidatPrefill : NoInputPrefillIntegrationBase<GarmezoPersonNavninfoKandidatOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonNavninfoKandidatPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                // Only reached for a null or empty setting; the helper receives that value with
                // the context and its result is used as the key.
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            // The base URL must end with '/' since the parts are joined without a separator.
            string apiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/NavninfoKandidat/" + initials;
            
            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // A non-success status throws, so no output is written and the exception
                // propagates.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));

                var listObjects = JArray.Parse(response);
                // An empty array makes obj null, skipping all outputs; extra elements are ignored.
                var obj = listObjects.FirstOrDefault(); 

                if (obj != null)
                {

                    this.SetOutputValue(GarmezoPersonNavninfoKandidatOutput.PersonId, obj["personId"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoKandidatOutput.Fornavn, obj["fornavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoKandidatOutput.Etternavn, obj["etternavn"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoKandidatOutput.Adresse, obj["adresse"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoKandidatOutput.PostNr, obj["postnr"].ToString(), context);
                    // Mobil reads 'mobiltlf' and Epost reads 'epost'; a missing key makes ToString
                    // throw on null, leaving earlier outputs set and later ones unset.
                    this.SetOutputValue(GarmezoPersonNavninfoKandidatOutput.Epost, obj["epost"].ToString(), context);
                    this.SetOutputValue(GarmezoPersonNavninfoKandidatOutput.Mobil, obj["mobiltlf"].ToString(), context);
                }

                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }

    public class GarmezoPersonNavninfoKandidatPropertyGridObject : PropertyGridObjectBase<GarmezoPersonNavninfoKandidatPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonNavninfoKandidatOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonNavninfoKandidatOutput>> OutputFields
        {
            // Pass-through, so grid edits land on the prefill's own list.
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }
}
