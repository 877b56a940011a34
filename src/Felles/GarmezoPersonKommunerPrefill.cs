/*
 * Retrieves the Kommuner list from the SkjemaData/Felles/Kommuner resource and adds one Kommune
 * output row per array element, filled with its kommuneKode, kommuneNavn and fylkeNavn text.
 * Trigger runs the download, the JSON array parse and the row filling in sequence. The grid class
 * forwards OutputFields to the integration it wraps.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Integration;
using eDocument.Integration.Prefill;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Configuration;

namespace Garmezo.Preutfylling.Felles
{
    [Serializable]
    [CustomFieldAttribute("Garmezo_Felles_Kommuner", typeof(GarmezoPersonKommunerPropertyGridObject))]
        public class GarmezoPersonKommunerPrefill : NoInputPrefillIntegrationBase<GarmezoPersonKommunerOutput>
        {
            private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonKommunerPrefill>();

            public override async Task Trigger(PrefillIntegrationContext context)
            {
                // The path is appended as is, so EposApiBaseUrl needs a trailing slash.
                string apiUrl = $"{WebConfigurationManager.AppSettings["EposApiBaseUrl"]}SkjemaData/Felles/Kommuner";
                Log.Debug("Trigger() start - kaller: " + apiUrl);

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                    // Send the GET request and await the response
                    var response = await httpClient.GetStringAsync(apiUrl);
                    // A body that is not a JSON array throws here, after the download and before
                    // any row exists.
                    JArray listObjects = JArray.Parse(response);

                    foreach (var obj in listObjects)
                    {
                        var row = AddRow(GarmezoPersonKommunerOutput.Kommune, context);
                        if (row == null)
                        {
                            continue;
                        }

                        // Each key is read with the string indexer; a missing key throws on
                        // ToString and stops the remaining elements, while rows added earlier
                        // stay.
                        SetOutputValue(GarmezoPersonKommunerOutput.KommuneKode, obj["kommuneKode"].ToString(), context, row);
                        SetOutputValue(GarmezoPersonKommunerOutput.KommuneNavn, obj["kommuneNavn"].ToString(), context, row);
                        SetOutputValue(GarmezoPersonKommunerOutput.FylkeNavn, obj["fylkeNavn"].ToString(), context, row);
                        // SetInitialState is called last, after all three fields are set.
                        row.SetInitialState(context.Model);
                    }

                    // The logged Count is the array size, which can exceed the number of rows
                    // added when AddRow returns null.
                    Log.Debug("Trigger() slutt - Count: " + listObjects.Count);
                }
            }
        }

        public class GarmezoPersonKommunerPropertyGridObject : PropertyGridObjectBase<GarmezoPersonKommunerPrefill>
        {
            [Category("Garmezo")]
            [Description("Felter som skal preutfylles.")]
            [Editor(typeof(OutputFieldEditor<GarmezoPersonKommunerOutput>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<GarmezoPersonKommunerOutput>> OutputFields
            {
                // The getter reads the wrapped integration's list each time; nothing is cached
                // here.
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }

}
