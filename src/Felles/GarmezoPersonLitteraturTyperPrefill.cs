/*
 * Fetches a JSON array of literature-type codes and names from a REST endpoint and writes them as
 * rows into a form model, with no input from the form. Trigger builds the URL from configuration
 * and downloads and parses the array. For every element that gets a row, it fills two output
 * fields and then calls SetInitialState on that row.
 */
using Common.Logging;
using eDocument;
using Newtonsoft.Json.Linq;
using System.Drawing.Design;
using System.Threading.Tasks;
using System.Net.Http;
using System;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using System.Web.Configuration;
using System.Web;
using eDocument.Core.Common;

namespace Garmezo.Preutfylling.Felles {
    /// <summary>
    /// The key string passed to CustomFieldAttribute ties this prefill to the property grid class
    /// that edits its OutputFields.
    /// </summary>
    [Serializable]
    [CustomFieldAttribute("Garmezo_Felles_LitteraturTyper", typeof(GarmezoPersonLitteraturTyperPropertyGridObject))]
    public class GarmezoPersonLitteraturTyperPrefill : NoInputPrefillIntegrationBase<GarmezoPersonLitteraturTyperOutput> {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonLitteraturTyperPrefill>();
        public async override Task Trigger(PrefillIntegrationContext context) {
            // If the setting is missing, this gives null, url becomes the bare relative path, and
            // new Uri throws UriFormatException.
            string baseApi = WebConfigurationManager.AppSettings["EposApiBaseUrl"];
            // The path is joined by plain concatenation, so the configured base must end with a
            // slash for the path to become its own segment.
            string url = baseApi+"SkjemaData/Felles/LitteraturTyper";

            Log.Debug("Trigger() start - kaller: " + url);

            using (var httpClient = new HttpClient()) {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // GetStringAsync throws HttpRequestException on a non-success status, and nothing
                // here catches it, so no rows are added and the caller sees the exception.
                string response = await httpClient.GetStringAsync(new Uri(url));
                JArray listObjects = JArray.Parse(response);
                foreach (var obj in listObjects) {
                    var row = AddRow(GarmezoPersonLitteraturTyperOutput.LittType, context);
                    // An element whose row comes back null is skipped, and none of its values are
                    // written.
                    if (row == null) continue;	
				
                    // If the key is missing, the indexer returns null and ToString throws, leaving
                    // the rows added so far in place.
                    SetOutputValue(GarmezoPersonLitteraturTyperOutput.LittTypeKode, obj["littTypeKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonLitteraturTyperOutput.LittTypeNavn, obj["littTypeNavn"].ToString(), context, row);
                row.SetInitialState(context.Model);
                }
                // This logs the array length, not the rows added, so 5 elements with one null row
                // still log 5.
                Log.Debug($"Trigger() slutt - Count: {listObjects.Count}");
            }
        }
    }
}
