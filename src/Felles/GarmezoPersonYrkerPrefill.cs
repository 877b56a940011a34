/*
 * Loads a JSON array from a web API and turns each element into an option of the Yrke field
 * instead of a row. Trigger reads a different base setting, NposApiBaseUrl, sends an extra
 * X-Requested-By header, and then parses the body with JArray.Parse. For each element it passes
 * the navn and id values to AddOutputOption. The property grid class exposes the prefill's
 * OutputFields to the designer, and the enum has a single OutputField-annotated member.
 */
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
    /// Preutfyllinger - Felles.Yrker.I
    /// </summary>
    [Serializable, CustomField("Garmezo_Felles_Yrker", typeof(GarmezoPersonYrkerPropertyGridObject))]
    public class GarmezoPersonYrkerPrefill : NoInputPrefillIntegrationBase<GarmezoPersonYrkerOutput>
    {
        /// <summary>
        /// Log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonYrkerPrefill>();

        /// <summary>
        /// Når kolonnen skal oppdateres
        /// </summary>
        /// <param name="context">konteksten</param>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // The path is concatenated directly, so NposApiBaseUrl must end with a slash; if the
            // setting is missing, the relative remainder makes new Uri throw.
            string strApiUrl = WebConfigurationManager.AppSettings["NposApiBaseUrl"] + "Personalia/yrker";

            Log.Debug($"Trigger() start - kaller: {strApiUrl}");
            using (var httpClient = new HttpClient())
            {
                // The X-Requested-By header is sent only by this prefill; the other prefills here
                // send only User-Agent.
                httpClient.DefaultRequestHeaders.Add("X-Requested-By", "eDocument");
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // A non-success status code makes GetStringAsync throw, so no options are added.
                string result = await httpClient.GetStringAsync(new Uri(strApiUrl));

                var listObjects = JArray.Parse(result);
                foreach (var objItem in listObjects)
                {
                    // The null-conditional calls pass null rather than throwing when navn or id is
                    // missing, so one option is still added for every element.
                    AddOutputOption(GarmezoPersonYrkerOutput.Yrke, objItem["navn"]?.ToString(), objItem["id"]?.ToString(), context, false);
                }
                // Because every element leads to exactly one AddOutputOption call, the logged
                // count equals the number of options added.
                Log.Debug($"Trigger() slutt - Count: {listObjects.Count.ToString()}");
            }
        }
    }

    /// <summary>
    /// Preutfyllinger - Felles.Yrker.II
    /// </summary>
    public class GarmezoPersonYrkerPropertyGridObject : PropertyGridObjectBase<GarmezoPersonYrkerPrefill>
    {
        /// <summary>
        /// Felter som skal preutfylles
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonYrkerOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonYrkerOutput>> OutputFields
        {
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }

    /// <summary>
    /// Felter for "Garmezo.Person.Yrker"
    /// </summary>
    public enum GarmezoPersonYrkerOutput
    {
        [OutputField("Yrke", "Yrke", "Yrke", "liste", true)]
        Yrke
    }
}
