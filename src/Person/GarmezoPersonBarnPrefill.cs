/*
 * Lists a person's children in a repeating form section, using JSON fetched from a web API.
 * Trigger settles the initials from a configuration override, or from Helper with the context, and
 * builds the request URL from the base URL setting. Unlike the sorted lists, rows here follow the
 * order of the response array. For each object AddRow supplies a row, five fields are written, and
 * SetInitialState is called with the model. A property grid class exposes the prefill's
 * OutputFields to a designer.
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
    [CustomField("Garmezo_List_Person_Barn", typeof(GarmezoPersonBarnPropertyGridObject))]
    public class GarmezoPersonBarnPrefill : NoInputPrefillIntegrationBase<GarmezoPersonBarnOutput>
    {
        /// <summary>
        /// Class-wide static logger for the start and end debug messages of Trigger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonBarnPrefill>();
        
        #region Methods

        public async override Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty "Garmezo_test_initialer" value replaces the context-derived initials;
            // Helper runs only when the value is empty or missing.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (string.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            string apiBase = WebConfigurationManager.AppSettings["EposApiBaseUrl"];
            // Concatenated as is, so the base setting must be absolute and end with a slash, or
            // new Uri throws.
            string apiUrl = apiBase + "SkjemaData/Person/Barn/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // Throws on a non-success status code, and the parse below throws unless the body
                // is a JSON array.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));

                var listObjects = JArray.Parse(response);

                // No sorting here; rows appear in the order the API returned them.
                foreach (var obj in listObjects)
                {
                    var row = AddRow(GarmezoPersonBarnOutput.Barn, context);
                    // Objects for which AddRow returns null are skipped.
                    if (row == null)
                        continue;

                    // A missing key throws when ToString is called on the null result, while a
                    // JSON null is written as an empty string.
                    SetOutputValue(GarmezoPersonBarnOutput.Id, obj["barnId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonBarnOutput.Navn, obj["barnNavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonBarnOutput.FoedtAar, obj["barnFoedtaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonBarnOutput.DoedAar, obj["barnDoedaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonBarnOutput.Merknad, obj["merknad"].ToString(), context, row);
                    // Done after the five fields are set.
                    row.SetInitialState(context.Model);
                }

                // Counts every returned object, skipped or not.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// Grid wrapper forwarding OutputFields to the wrapped prefill in both directions.
    /// </summary>
    public class GarmezoPersonBarnPropertyGridObject : PropertyGridObjectBase<GarmezoPersonBarnPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonBarnOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonBarnOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }

}
