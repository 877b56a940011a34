/*
 * Fetches the list of position types from the configured API with one GET request and fills one
 * repeating output row per array element with its code and name. It takes no input fields, so the
 * work starts and ends in Trigger.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Common.Logging;

namespace Garmezo.Preutfylling.Felles
{
    [Serializable]
    [CustomField("Garmezo_Felles_StillingsTyper", typeof(GarmezoPersonStillingsTyperPropertyGridObject))]
    public class GarmezoPersonStillingsTyperPrefill : NoInputPrefillIntegrationBase<GarmezoPersonStillingsTyperOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonStillingsTyperPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Plain string concatenation, so the EposApiBaseUrl setting must end with a slash: a
            // base ending in api/ gives .../api/SkjemaData/Felles/StillingsTyper.
            string apiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Felles/StillingsTyper";

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                // Every request carries this fixed browser-style User-Agent header.
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));
                // The response body must be a top-level JSON array, and each element is read for
                // its stillingtypeKode and stillingtype properties.
                var listObjects = JArray.Parse(response);

                foreach (var item in listObjects)
                {
                    IRowInstance row = AddRow(GarmezoPersonStillingsTyperOutput.StillingsType, context);

                    // When AddRow gives null, that element is skipped, but it still counts in the
                    // total logged after the loop.
                    if (row == null) continue;

                    SetOutputValue(GarmezoPersonStillingsTyperOutput.StillingsTypeKode, item["stillingtypeKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonStillingsTyperOutput.StillingsTypeNavn, item["stillingtype"].ToString(), context, row);

                    row.SetInitialState(context.Model);
                }

                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }
}
