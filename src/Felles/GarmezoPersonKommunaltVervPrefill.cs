/*
 * Adds a KomVerv output row for each element of the JSON array served at
 * SkjemaData/Felles/KommunaltVerv under the EposApiBaseUrl setting, copying the komVervKode and
 * komVervNavn values into the row. Trigger handles the whole fetch-and-fill sequence. The property
 * grid object forwards its OutputFields to the integration.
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
    /// <summary>
    /// Serialization covers the instance; the static logger below is excluded.
    /// </summary>
    [Serializable]
    [CustomField("Garmezo_Felles_KommunaltVerv", typeof(GarmezoPersonKommunaltVervPropertyGridObject))]
    public class GarmezoPersonKommunaltVervPrefill : NoInputPrefillIntegrationBase<GarmezoPersonKommunaltVervOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonKommunaltVervPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string apiUrl = $"{WebConfigurationManager.AppSettings["EposApiBaseUrl"]}SkjemaData/Felles/KommunaltVerv";
            Log.Debug("Trigger() start - kaller: " + apiUrl);

            // The using block disposes the client after the loop, including when an exception
            // leaves early.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // Send the GET request and await the response
                var response = await httpClient.GetStringAsync(apiUrl);
                JArray listObjects = JArray.Parse(response);

                foreach (var obj in listObjects)
                {
                    var row = AddRow(GarmezoPersonKommunaltVervOutput.KomVerv, context);
                    // A null from AddRow skips only this element; the loop carries on with the
                    // next.
                    if (row == null)
                    {
                        continue;
                    }

                    // An element without komVervKode throws here, since the indexer gives null; a
                    // key holding JSON null gives an empty string instead.
                    SetOutputValue(GarmezoPersonKommunaltVervOutput.KomVervKode, obj["komVervKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaltVervOutput.KomVervNavn, obj["komVervNavn"].ToString(), context, row);
                    row.SetInitialState(context.Model);
                }

                Log.Debug("Trigger() slutt - Count: " + listObjects.Count);
            }
        }
    }

    public class GarmezoPersonKommunaltVervPropertyGridObject : PropertyGridObjectBase<GarmezoPersonKommunaltVervPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonKommunaltVervOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonKommunaltVervOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            // Assigning a list replaces the integration's OutputFields value.
            set { PrefillIntegration.OutputFields = value; }
        }
    }

}
