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
    /// <summary>
    /// Fetches SkjemaData/Felles/Fylker and adds one Fylke row per array element. Log is static, so
    /// it is not part of the serialized instance.
    /// </summary>
    [Serializable]
    [CustomField("Garmezo_Felles_Fylker", typeof(GarmezoPersonFylkerPropertyGridObject))]
    public class GarmezoPersonFylkerPrefill : NoInputPrefillIntegrationBase<GarmezoPersonFylkerOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonFylkerPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // The base URL must end with a slash, because the path is appended directly.
            string apiUrl = $"{WebConfigurationManager.AppSettings["EposApiBaseUrl"]}SkjemaData/Felles/Fylker";
            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // Send the GET request and await the response
                var response = await httpClient.GetStringAsync(apiUrl);
                // A non-success status or a body that is not a JSON array throws before any row
                // exists.
                JArray listObjects = JArray.Parse(response);

                foreach (var obj in listObjects)
                {
                    var row = AddRow(GarmezoPersonFylkerOutput.Fylke, context);
                    // A null row skips the element, but the element is still counted in the logged
                    // total.
                    if (row == null)
                    {
                        continue;
                    }

                    // The key is exactly "fylkesnr". If it is missing, ToString throws and the
                    // loop stops partway.
                    SetOutputValue(GarmezoPersonFylkerOutput.FylkeNmr, obj["fylkesnr"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonFylkerOutput.FylkeKode, obj["fylkeKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonFylkerOutput.FylkeNavn, obj["fylkeNavn"].ToString(), context, row);
                    row.SetInitialState(context.Model);
                }

                Log.Debug("Trigger() slutt - Count: " + listObjects.Count);
            }
        }
    }

    public class GarmezoPersonFylkerPropertyGridObject : PropertyGridObjectBase<GarmezoPersonFylkerPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonFylkerOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonFylkerOutput>> OutputFields
        {
            // This only forwards to the prefill's OutputFields.
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }

}
