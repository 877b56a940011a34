using Common.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument.Controls;
using eDocument.Integration.Prefill;

namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Preutfyllinger - Felles.SivilstatusTyperInn.I
    /// </summary>
    [Serializable, CustomField("Garmezo_Felles_SivilstatusTyperInn", typeof(GarmezoPersonSivilstatusTyperInnPropertyGridObject))]
    public class GarmezoPersonSivilstatusTyperInnPrefill : NoInputPrefillIntegrationBase<GarmezoPersonSivilstatusTyperInnOutput>
    {
        /// <summary>
        /// Log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonSivilstatusTyperInnPrefill>();

        /// <summary>
        /// Når kolonnen skal oppdateres
        /// </summary>
        /// <param name="context">konteksten</param>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // The base address is used as is, so the setting must end with a slash. If the key is
            // missing, only the relative path is left and the Uri constructor throws.
            string strApiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Felles/SivilstatusTyperInn";

            Log.Debug($"Trigger() start - kaller: {strApiUrl}");
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // GetStringAsync throws on a non-success status, so a failed call adds no rows.
                string result = await httpClient.GetStringAsync(new Uri(strApiUrl));

                // The response must be a top-level JSON array. JArray.Parse throws on an object.
                var listObjects = JArray.Parse(result);
                foreach (var objItem in listObjects)
                {
                    // One SivilstatusType row per array element. When AddRow returns null, that
                    // element is skipped but still counted in the closing log.
                    var row = AddRow(GarmezoPersonSivilstatusTyperInnOutput.SivilstatusType, context);
                    if (row != null)
                    {
                        // Every element needs "innstatus". A missing key makes ToString throw and
                        // stops the loop, leaving the rows added so far. A JSON null gives an
                        // empty string.
                        SetOutputValue(GarmezoPersonSivilstatusTyperInnOutput.Innstatus, objItem["innstatus"].ToString(), context, row);
                        // Runs only after the row's value is set.
                        row.SetInitialState(context.Model);
                    }
                }
                Log.Debug($"Trigger() slutt - Count: {listObjects.Count.ToString()}");
            }
        }
    }

    /// <summary>
    /// Preutfyllinger - Felles.SivilstatusTyperInn.II
    /// </summary>
    public class GarmezoPersonSivilstatusTyperInnPropertyGridObject : PropertyGridObjectBase<GarmezoPersonSivilstatusTyperInnPrefill>
    {
        /// <summary>
        /// Felter som skal preutfylles
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonSivilstatusTyperInnOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonSivilstatusTyperInnOutput>> OutputFields
        {
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }

    /// <summary>
    /// Felter for "Garmezo.Person.SivilstatusTyperInn"
    /// </summary>
    public enum GarmezoPersonSivilstatusTyperInnOutput
    {
        /// <summary>
        /// SivilstatusType is the row target given to AddRow. Innstatus is the value set in each
        /// row.
        /// </summary>
        [OutputField("Sivilstatus ved innvalg", "SivilstatusType", "Sivilstatus type", "liste")]
        SivilstatusType,

        [OutputField("Sivilstatus ved innvalg", "Innstatus", "Sivilstatus type", "tekst")]
        Innstatus
    }
}
