/*
 * Fills a repeating table of a person's honours from a JSON array fetched over HTTP. Trigger
 * resolves the person key, calls the Utmerkelser path, sorts the elements by the text in sortering
 * and adds one row per element. Each row gets four properties before SetInitialState is called on
 * it. The property grid object passes the prefill's OutputFields list through for editing.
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
    [CustomField("Garmezo_List_Person_Utmerkelser", typeof(GarmezoPersonUtmerkelserPropertyGridObject))]
    public class GarmezoPersonUtmerkelserPrefill : NoInputPrefillIntegrationBase<GarmezoPersonUtmerkelserOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonUtmerkelserPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {

            // Only an empty or absent setting falls back to Helper.EnsureNameWithoutDomain, called
            // with that value and the context.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];

            if (string.IsNullOrEmpty(initials))
                initials = Helper.EnsureNameWithoutDomain(initials, context);

            // The base setting must end in a slash; the key is appended without escaping.
            string url = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/Utmerkelser/" + initials;
            Log.Debug("Trigger() start - kaller: " + url);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // A non-success response throws here and no rows are added.
                var response = await httpClient.GetStringAsync(new Uri(url));

                var listObjects = JArray.Parse(response);
                // The order is textual, not numeric: sortering values 3, 20, 100 become 100, 20,
                // 3. Elements without sortering come first.
                var sorted = new JArray(listObjects.OrderBy(obj => (string)obj["sortering"]));

                foreach (var obj in sorted)
                {
                    var row = AddRow(GarmezoPersonUtmerkelserOutput.Utmerkelse, context);
                    // A null row skips the element entirely.
                    if (row == null)
                        continue;

                    // Each element needs all four keys, or ToString on the null indexer result
                    // throws.
                    SetOutputValue(GarmezoPersonUtmerkelserOutput.Navn, obj["navn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonUtmerkelserOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonUtmerkelserOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonUtmerkelserOutput.Merknad, obj["merknad"].ToString(), context, row);

                    row.SetInitialState(context.Model);
                }


                // Logs the number received, not the number of rows added.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }
    /// <summary>
    /// OutputFields has no backing field here; it reads and writes the prefill's own list.
    /// </summary>
    public class GarmezoPersonUtmerkelserPropertyGridObject : PropertyGridObjectBase<GarmezoPersonUtmerkelserPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonUtmerkelserOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonUtmerkelserOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }
}
