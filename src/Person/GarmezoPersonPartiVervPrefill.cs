/*
 * Fills the PartiVerv list of the form from the SkjemaData/Person/PartiVerv endpoint of the Epos
 * API. Trigger resolves the initials, downloads a JSON array, sorts it by the text of each
 * element's sortering property and adds one row per element with ten fields set. The property grid
 * object passes the prefill's OutputFields list to the designer's OutputFieldEditor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument;
using eDocument.Controls;
using eDocument.Core;
using eDocument.Core.Extensions;
using eDocument.Integration.Prefill;
using eDocument.Services;
using eDocument.Services.Addin;
using eDocument.Services.Addin.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Common.Logging;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomFieldAttribute("Garmezo_List_Person_PartiVerv", typeof(GarmezoPersonPartiVervPropertyGridObject))]
    public class GarmezoPersonPartiVervPrefill : NoInputPrefillIntegrationBase<GarmezoPersonPartiVervOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPartiVervPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty Garmezo_test_initialer setting fixes the person for every call.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                // Only used when that setting is empty; the initials then come from
                // Helper.EnsureNameWithoutDomain with the context.
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            string apiUrl =
                WebConfigurationManager.AppSettings["EposApiBaseUrl"] +
                "SkjemaData/Person/PartiVerv/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // A failing status throws HttpRequestException and nothing is added.
                string response = await httpClient.GetStringAsync(new Uri(apiUrl));

                JArray listObjects = JArray.Parse(response);


                // The sort compares strings, not numbers: sortering values "2", "10", "1" come out
                // as "1", "10", "2". Elements without sortering yield null and come first, and
                // OrderBy is stable, so equal keys keep the response order.
                JArray sorted = new JArray(listObjects.OrderBy(obj => (string)obj["sortering"]));
                foreach (var obj in sorted)
                {
                    // Rows are added in sorted order; a null row skips that element.
                    var row = AddRow(GarmezoPersonPartiVervOutput.PartiVerv, context);
 
                    if (row == null) continue;
                    // Every key must be present and match case exactly; a missing key makes
                    // ToString throw, and a JSON null value becomes an empty string.
                    SetOutputValue(GarmezoPersonPartiVervOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.PartiOrgan, obj["partiorgan"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.Sted, obj["sted"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.Verv, obj["verv"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.PartivervId, obj["partivervId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.PartiNivaaKode, obj["partiNivaaKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.PartiNivaaNavn, obj["partiNivaaNavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.HovedYrke, obj["hovedyrke"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiVervOutput.Merknad, obj["merknad"].ToString(), context, row);

                    // Called only after all ten fields of the row are set.
                    row.SetInitialState(context.Model);
                }
                // Counts the unsorted response array, which has the same number of elements as the
                // sorted copy.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }

    }
    /// <summary>
    /// Design-time wrapper whose OutputFields property reads and writes the prefill's own list.
    /// </summary>
    public class GarmezoPersonPartiVervPropertyGridObject : PropertyGridObjectBase<GarmezoPersonPartiVervPrefill>
    {
        public GarmezoPersonPartiVervPropertyGridObject()
            : base()
        {
        }


        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonPartiVervOutput>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<eDocument.Controls.PrefillIntegrationOutputField<GarmezoPersonPartiVervOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value;}
        }
    }

}
