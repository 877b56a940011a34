/*
 * Populates KomPeriode output rows from the SkjemaData/Felles/KommunalPeriode API resource.
 * Trigger reads the base address from app settings, then fetches and parses a JSON array. For each
 * element it adds a row, writes komPeriodeKode, komPeriodeTekst, fraaar and tilaar into it as
 * strings, and calls SetInitialState with the context's model. The property grid object forwards
 * its OutputFields to the integration.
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
    /// CustomField pairs the key Garmezo_Felles_KommunalPeriode with the grid type declared below.
    /// </summary>
    [Serializable]
    [CustomField("Garmezo_Felles_KommunalPeriode", typeof(GarmezoPersonKommunalPeriodePropertyGridObject))]
    public class GarmezoPersonKommunalPeriodePrefill : NoInputPrefillIntegrationBase<GarmezoPersonKommunalPeriodeOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonKommunalPeriodePrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string apiUrl = $"{WebConfigurationManager.AppSettings["EposApiBaseUrl"]}SkjemaData/Felles/KommunalPeriode";
            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                // Every request from this client carries this fixed User-Agent header.
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // Send the GET request and await the response
                var response = await httpClient.GetStringAsync(apiUrl);
                JArray listObjects = JArray.Parse(response);

                foreach (var obj in listObjects)
                {
                    var row = AddRow(GarmezoPersonKommunalPeriodeOutput.KomPeriode, context);
                    // An element whose AddRow result is null gets no values and no SetInitialState
                    // call.
                    if (row == null)
                    {
                        continue;
                    }

                    SetOutputValue(GarmezoPersonKommunalPeriodeOutput.KomPeriodeKode, obj["komPeriodeKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunalPeriodeOutput.KomPeriodeTekst, obj["komPeriodeTekst"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunalPeriodeOutput.FraÅr, obj["fraaar"].ToString(), context, row);
                    // These four lookups run in order, so a missing tilaar key throws only after
                    // the first three values are already set on the row.
                    SetOutputValue(GarmezoPersonKommunalPeriodeOutput.TilÅr, obj["tilaar"].ToString(), context, row);
                    row.SetInitialState(context.Model);
                }

                // This is logged only on success; an exception above skips this line.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count);
            }
        }
    }

    public class GarmezoPersonKommunalPeriodePropertyGridObject : PropertyGridObjectBase<GarmezoPersonKommunalPeriodePrefill>
    {
        /// <summary>
        /// The attributes place the list under the Garmezo category in the grid, with
        /// OutputFieldEditor as its editor.
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonKommunalPeriodeOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonKommunalPeriodeOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }

}
