/*
 * Fetches a person's publications as a JSON array from a web API and writes each one into a new
 * row of a repeating form section. Trigger takes the initials from the "Garmezo_test_initialer"
 * setting, or from Helper with the context when that setting is empty, and calls the Litteratur
 * endpoint under the base URL. The rows keep the order of the response, with no sorting. For every
 * object AddRow creates a row, nine fields are copied in, and SetInitialState is called with the
 * model. A property grid class lets a designer edit the prefill's OutputFields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// PrefillIntegration
    /// </summary>
    [Serializable]
    [CustomField("Garmezo_List_Person_Litteratur", typeof(GarmezoPersonLitteraturPropertyGridObject))]
    public class GarmezoPersonLitteraturPrefill : NoInputPrefillIntegrationBase<GarmezoPersonLitteraturOutput>
    {
        /// <summary>
        /// One static logger for every instance, written to at the start and end of Trigger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonLitteraturPrefill>();
        
        #region Methods
        public async override Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty configured value overrides the context; only an empty or absent setting
            // leads to the Helper call.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (string.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            string apiBase = WebConfigurationManager.AppSettings["EposApiBaseUrl"];
            // Simple concatenation: the base setting must be an absolute URI ending with a slash,
            // or new Uri throws. The initials are not escaped.
            string apiUrl = apiBase + "SkjemaData/Person/Litteratur/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // Throws on a non-success status. JArray.Parse then throws unless the text is a
                // JSON array, so Trigger stops before adding rows.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));
                var listObjects = JArray.Parse(response);

                // Iterates the array in response order, unlike the sorted prefills.
                foreach (var obj in listObjects)
                {
                    var row = AddRow(GarmezoPersonLitteraturOutput.Litteratur, context);
                    // A null row skips the object entirely.
                    if (row == null)
                        continue;

                    // The keys must match exactly, including case. An absent key throws on
                    // ToString, while a JSON null gives an empty string. Numbers and other scalars
                    // are written as their text form.
                    SetOutputValue(GarmezoPersonLitteraturOutput.LitteraturId, obj["litteraturId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturOutput.TypeKode, obj["littTypeKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturOutput.TypeNavn, obj["littTypeNavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturOutput.Forfatter, obj["forfatter"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturOutput.Tittel, obj["tittel"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturOutput.Forlag, obj["forlag"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturOutput.UtgivelsesSted, obj["utgsted"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturOutput.UtgivelsesAar, obj["utgaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturOutput.Merknad, obj["merknad"].ToString(), context, row);

                    // Called after all nine values are in place.
                    row.SetInitialState(context.Model);
                }

                // Reports how many objects the API returned, whether or not a row was added for
                // each.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// Wrapper for the designer grid; its OutputFields property reads and assigns the prefill's own
    /// list, grouped under "Garmezo" with a custom editor.
    /// </summary>
    public class GarmezoPersonLitteraturPropertyGridObject : PropertyGridObjectBase<GarmezoPersonLitteraturPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonLitteraturOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonLitteraturOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }

}
