/*
 * Fills the PartiSkifte list of the form from the SkjemaData/Person/Partiskifte endpoint of the
 * Epos API. The JSON array returned is ordered by the text of each element's sortering property,
 * and each element becomes one row with nine fields, including date, year and month for both the
 * from and the to side. Initials come from the Garmezo_test_initialer setting or, when that is
 * empty, from Helper.EnsureNameWithoutDomain. The property grid object exposes the prefill's
 * OutputFields list to the designer.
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
    [CustomFieldAttribute("Garmezo_List_Person_Partiskifte", typeof(GarmezoPersonPartiskiftePropertyGridObject))]
    public class GarmezoPersonPartiskiftePrefill : NoInputPrefillIntegrationBase<GarmezoPersonPartiskifteOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPartiskiftePrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Set only for testing; when non-empty, it replaces the lookup through Helper.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            // Plain concatenation: the base URL must end with a slash or the path runs into it.
            string apiUrl =
                WebConfigurationManager.AppSettings["EposApiBaseUrl"] +
                "SkjemaData/Person/Partiskifte/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // GetStringAsync throws on a non-success status, so no rows are added when the API
                // fails.
                string response = await httpClient.GetStringAsync(new Uri(apiUrl));

                // Anything other than a JSON array makes Parse throw.
                JArray listObjects = JArray.Parse(response);


                // Ordered as text: "9" sorts after "10". A missing sortering gives null, which
                // sorts first, and ties keep their original order.
                JArray sorted = new JArray(listObjects.OrderBy(obj => (string)obj["sortering"]));
                foreach (var obj in sorted)
                {
                    // AddRow may return null; that element is then skipped.
                    var row = AddRow(GarmezoPersonPartiskifteOutput.PartiSkifte, context);
                    if (row == null) continue;
                    // Keys are case-sensitive; a missing key throws on ToString, while rows added
                    // earlier remain in the list.
                    SetOutputValue(GarmezoPersonPartiskifteOutput.Parti, obj["parti"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiskifteOutput.Merknad, obj["merknad"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiskifteOutput.PartiSkifteId, obj["partiSkifteId"].ToString(), context, row);
                    // The from side is filled from three separate JSON properties (fradato,
                    // fraaar, framaaned), and the to side likewise; each is copied as is, with no
                    // check between them.
                    SetOutputValue(GarmezoPersonPartiskifteOutput.FraDato, obj["fradato"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiskifteOutput.FraÅr, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiskifteOutput.FraMåned, obj["framaaned"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiskifteOutput.TilDato, obj["tildato"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiskifteOutput.TilÅr, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPartiskifteOutput.TilMåned, obj["tilmaaned"].ToString(), context, row);

                    // Runs only after the row's nine fields are set, with the form's model.
                    row.SetInitialState(context.Model);
                }
                // The count comes from the unsorted array, which holds the same elements as the
                // sorted one.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }

    }
    public class GarmezoPersonPartiskiftePropertyGridObject : PropertyGridObjectBase<GarmezoPersonPartiskiftePrefill>
    {
        public GarmezoPersonPartiskiftePropertyGridObject()
            : base()
        {
        }


        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonPartiskifteOutput>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<eDocument.Controls.PrefillIntegrationOutputField<GarmezoPersonPartiskifteOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value;}
        }
    }

}
