/*
 * Fills a repeating education table for one person from an HTTP service returning a JSON array.
 * Trigger resolves the person key, fetches the Utdanning path, orders the elements by their
 * sortering text and adds one row per element in that order. Four properties are set on each row
 * before SetInitialState. The property grid object exposes the prefill's OutputFields list.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Security;
using System.Threading.Tasks;
using System.Web.Configuration; 
using Garmezo.Preutfylling;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomField("Garmezo_List_Person_Utdanning", typeof(GarmezoPersonUtdanningPropertyGridObject))]
    public class GarmezoPersonUtdanningPrefill : NoInputPrefillIntegrationBase<GarmezoPersonUtdanningOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonUtdanningPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {

            // A non-empty setting is used as the key; otherwise Helper.EnsureNameWithoutDomain
            // derives it from the empty value and the context.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];

            if (string.IsNullOrEmpty(initials))
                initials = Helper.EnsureNameWithoutDomain(initials, context);

            // Direct concatenation, so the base setting must end in a slash and the key goes in
            // unescaped.
            string url = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/Utdanning/" + initials;
            Log.Debug("Trigger() start - kaller: " + url);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // Throws on a non-success status, before sorting or any row.
                var response = await httpClient.GetStringAsync(new Uri(url));

                var listObjects = JArray.Parse(response);
                // Sorting compares sortering as text, so 2, 10, 9 come out as 10, 2, 9. Elements
                // without the key cast to null and sort first, and equal values keep their
                // received order because OrderBy is stable.
                var sorted = new JArray(listObjects.OrderBy(obj => (string)obj["sortering"]));

                foreach (var obj in sorted)
                {
                    var row = AddRow(GarmezoPersonUtdanningOutput.Utdanning, context);
                    // Skipped elements still count in the logged total.
                    if (row == null)
                        continue;

                    // Missing keys throw on ToString and stop the loop partway.
                    SetOutputValue(GarmezoPersonUtdanningOutput.UtdanningStedFag, obj["utdanning"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonUtdanningOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonUtdanningOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonUtdanningOutput.Merknad, obj["merknad"].ToString(), context, row);

                    // Runs after the row's four values are set.
                    row.SetInitialState(context.Model);
                }


                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }
    /// <summary>
    /// Forwards OutputFields to the prefill, so grid edits apply to it directly.
    /// </summary>
    public class GarmezoPersonUtdanningPropertyGridObject : PropertyGridObjectBase<GarmezoPersonUtdanningPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonUtdanningOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonUtdanningOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }
}
