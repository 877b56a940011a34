/*
 * Fills the Pårørende list of the form from the SkjemaData/Person/Paaroerende endpoint of the Epos
 * API, adding one row per element of the returned JSON array and setting eleven fields on each.
 * Initials come from the Garmezo_test_initialer setting or, when it is empty, from
 * Helper.EnsureNameWithoutDomain with the context. Elements keep the order of the response, since
 * no sorting is done. The property grid object gives the designer read and write access to the
 * prefill's OutputFields list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    [CustomFieldAttribute("Garmezo_List_Person_Pårørende", typeof(GarmezoPersonPårørendePropertyGridObject))]
    public class GarmezoPersonPårørendePrefill : NoInputPrefillIntegrationBase<GarmezoPersonPårørendeOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPårørendePrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty Garmezo_test_initialer value makes every call fetch the same person.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            // The path segment is spelled Paaroerende, with no non-ASCII letters; the base URL
            // must end with a slash.
            string apiUrl =
                WebConfigurationManager.AppSettings["EposApiBaseUrl"] +
                "SkjemaData/Person/Paaroerende/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // A failing status throws here, so no row is added.
                string response = await httpClient.GetStringAsync(new Uri(apiUrl));

                // The response must be a JSON array, or Parse throws.
                JArray listObjects = JArray.Parse(response);


                foreach (var obj in listObjects)
                {
                    // Each element asks for a row in the Pårørende list output; a null row skips
                    // that element, which still counts in the final log line.
                    var row = AddRow(GarmezoPersonPårørendeOutput.Pårørende, context);
                    if (row == null) continue;
                    // Keys are case-sensitive and must exist: a missing key throws on ToString and
                    // ends the loop, leaving rows added so far; a JSON null value becomes an empty
                    // string.
                    SetOutputValue(GarmezoPersonPårørendeOutput.PersonId, obj["personId"].ToString(), context, row);
                    // The output is named PaarorendeNmr while the JSON key is paarorendenr; the
                    // mapping follows the names as written here.
                    SetOutputValue(GarmezoPersonPårørendeOutput.PaarorendeNmr, obj["paarorendenr"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.PaarorendeType, obj["paarorendetype"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.PaarorendeTypeTekst, obj["paarorendetypeTekst"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.Navn, obj["navn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.Adresse, obj["adresse"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.PostNmr, obj["postnr"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.PostSted, obj["poststed"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.Mobil, obj["mobil"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.TlfArbeid, obj["tlfArbeid"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonPårørendeOutput.TlfPrivat, obj["tlfPrivat"].ToString(), context, row);

                    // Runs only after all eleven fields of the row are set, with the form's model.
                    row.SetInitialState(context.Model);
                }
                // Reports the array length, which can exceed the number of rows added.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }

    }
    /// <summary>
    /// Design-time wrapper whose OutputFields reads and writes the prefill's own list.
    /// </summary>
    public class GarmezoPersonPårørendePropertyGridObject : PropertyGridObjectBase<GarmezoPersonPårørendePrefill>
    {
        public GarmezoPersonPårørendePropertyGridObject()
            : base()
        {
        }


        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonPårørendeOutput>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<eDocument.Controls.PrefillIntegrationOutputField<GarmezoPersonPårørendeOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value;}
        }
    }

}
