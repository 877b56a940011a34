/*
 * Fills a repeating panel with a person's occupations, read from the EPOS service, and needs no
 * input fields. Trigger resolves the person's initials, GETs the list, orders it by sortering and
 * adds one row per item. The property grid class exposes only the output mapping.
 */
using Common.Logging;
using eDocument.Integration.Prefill;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using Garmezo.Preutfylling.NPOS;
using SystemInfo = eDocument.Controls.SystemInfo;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [eDocument.Controls.CustomField("Garmezo_List_Person_Yrker", typeof(GarmezoPersonYrkerPropertyGridObject))]
    public class GarmezoPersonYrkerPrefill : eDocument.Controls.NoInputPrefillIntegrationBase<GarmezoPersonYrkerOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonYrkerPrefill>();

        public override async Task Trigger(eDocument.Controls.PrefillIntegrationContext context)
        {
            // A non-empty configured value is used as the initials directly. Otherwise the
            // initials come from Helper.EnsureNameWithoutDomain with the context.
            string initials = ConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (string.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            var apiBaseUrl = ConfigurationManager.AppSettings["EposApiBaseUrl"];
            // The initials go into the path as they are, without escaping.
            var apiUrl = $"{apiBaseUrl}SkjemaData/Person/Yrker/{initials}";

            Log.Debug($"Trigger() start - kaller: {apiUrl}");

            // A new client is created for each trigger and disposed once the rows are written.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                string response = await httpClient.GetStringAsync(new Uri(apiUrl));

                JArray listObjects = JArray.Parse(response);
                // The sort compares sortering as strings, so "10" orders before "9". An item
                // without sortering has a null key and sorts first. JArray.Parse above throws
                // unless the body is a JSON array.
                JArray sorted = new JArray(listObjects.OrderBy(obj => (string)obj["sortering"]));
                foreach (JToken obj in sorted)
                {
                    var row = AddRow(GarmezoPersonYrkerOutput.Yrke, context);
                    if (row == null)
                        continue;

                    // Each item must have yrke, fraaar, tilaar and merknad, since a missing one is
                    // null and ToString throws.
                    SetOutputValue(GarmezoPersonYrkerOutput.YrkeNavn, obj["yrke"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonYrkerOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonYrkerOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonYrkerOutput.Merknad, obj["merknad"].ToString(), context, row);

                    row.SetInitialState(context.Model);
                }

                // The count is taken from the unsorted list and includes items whose row came back
                // null.
                Log.Debug($"Trigger() slutt - Count: {listObjects.Count}");
            }
        }
    }

    public class GarmezoPersonYrkerPropertyGridObject : eDocument.Controls.PropertyGridObjectBase<GarmezoPersonYrkerPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonYrkerOutput>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<eDocument.Controls.PrefillIntegrationOutputField<GarmezoPersonYrkerOutput>> OutputFields
        {
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }
}
