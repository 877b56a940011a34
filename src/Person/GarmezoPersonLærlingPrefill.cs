/*
 * Fills a repeating section with a person's apprenticeship entries from a web API. Trigger gets
 * the initials from a configuration override or, when that is empty, from Helper with the context,
 * and requests the "Laerling" endpoint under the base URL. The JSON array is sorted on the
 * "sortering" string, and each object gets a row from AddRow. Four fields are written into that
 * row before SetInitialState is called with the model. A property grid class exposes the prefill's
 * OutputFields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Linq;
using System.Web.Configuration;
using System.Threading.Tasks;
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
    [CustomField("Garmezo_List_Person_Lærling", typeof(GarmezoPersonLærlingPropertyGridObject))]
    public class GarmezoPersonLærlingPrefill : NoInputPrefillIntegrationBase<GarmezoPersonLærlingOutput>
    {
        /// <summary>
        /// Static logger shared by all instances, used for the start and end debug entries of
        /// Trigger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonLærlingPrefill>();
        
        #region Methods

        public async override Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty setting is used as is; Helper and the context are used only when it is
            // missing or empty.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (string.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            string apiBase = WebConfigurationManager.AppSettings["EposApiBaseUrl"];
            // The URL path spells the segment "Laerling" with plain letters, while the type names
            // use "Lærling". The base setting must end with a slash and be absolute.
            string apiUrl = apiBase + "SkjemaData/Person/Laerling/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {

                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // Throws on a non-success status, before any parsing or row creation.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));


                var listObjects = JArray.Parse(response);
                // Compares "sortering" as strings, so "2" sorts after "10". Null or missing keys
                // come first, and equal keys keep their original order.
                var sorted = new JArray(
                     listObjects.OrderBy(obj => (string)obj["sortering"]));

                foreach (var obj in sorted)
                {


                    var row = AddRow(GarmezoPersonLærlingOutput.Lærling, context);
                    // Objects with no row from AddRow are left out.
                    if (row == null)
                        continue;

                    // Case-sensitive key lookups; an absent key throws on ToString, and a JSON
                    // null is written as an empty string.
                    SetOutputValue(GarmezoPersonLærlingOutput.Utdanning, obj["utdanning"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLærlingOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLærlingOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLærlingOutput.Merknad, obj["merknad"].ToString(), context, row);
                    // Runs after the four fields are set.
                    row.SetInitialState(context.Model);
                }

                // Counts the full response array, including skipped objects.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// Gives the designer grid read and write access to the prefill's OutputFields list, with no
    /// copy made in between.
    /// </summary>
    public class GarmezoPersonLærlingPropertyGridObject : PropertyGridObjectBase<GarmezoPersonLærlingPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonLærlingOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonLærlingOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }

}
