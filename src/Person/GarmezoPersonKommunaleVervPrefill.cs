/*
 * Fills a repeating table of municipal roles for one person from an HTTP service that returns
 * JSON, with no form input. Trigger picks the person key from configuration or the context, builds
 * the request URL, fetches a JSON array and adds one table row per element. It copies thirteen
 * named properties into that row's output fields before calling SetInitialState on the row. The
 * companion property grid object edits the prefill's OutputFields list in place.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Net.Http;
using System.Web;
using System.Web.Security;
using System.Threading.Tasks;
using System.Web.Configuration; 
using Garmezo.Preutfylling;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomField("Garmezo_List_Person_KommunaleVerv", typeof(GarmezoPersonKommunaleVervPropertyGridObject))]
    public class GarmezoPersonKommunaleVervPrefill : NoInputPrefillIntegrationBase<GarmezoPersonKommunaleVervOutput>
    {
        /// <summary>
        /// One static logger shared by every instance of this prefill.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonKommunaleVervPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {

            // A non-empty Garmezo_test_initialer app setting wins over the context. Only when it
            // is missing or empty is Helper.EnsureNameWithoutDomain called, with that empty value
            // and the context, and its result becomes the key.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];

            if (string.IsNullOrEmpty(initials))
                initials = Helper.EnsureNameWithoutDomain(initials, context);

            // The key is appended as-is, with no URL escaping, so EposApiBaseUrl must end in a
            // slash: base .../api/ and key ABC give .../api/SkjemaData/Person/KommunaltVerv/ABC. A
            // missing base leaves a relative string, and new Uri below throws.
            string url = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/KommunaltVerv/" + initials;
            Log.Debug("Trigger() start - kaller: " + url);

            // A new client is created for each call and disposed when the block ends, also when
            // the request or parsing throws.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // GetStringAsync throws on a non-success status, so Trigger fails and adds no
                // rows.
                var response = await httpClient.GetStringAsync(new Uri(url));

                // The body must be a JSON array; an object or other text makes JArray.Parse throw
                // before any row exists.
                var listObjects = JArray.Parse(response);

                foreach (var obj in listObjects)
                {
                    var row = AddRow(GarmezoPersonKommunaleVervOutput.KommunaltVerv, context);
                    // A null row means the element is skipped and none of its values are written.
                    if (row == null)
                        continue;

                    // Every key read here must be present. A missing key makes the indexer return
                    // null and ToString throw, which ends the loop and keeps the rows already
                    // added.
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.VervType, obj["type"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.KommuneKode, obj["kommuneKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.KomFylkId, obj["komFylkId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.KommuneNavn, obj["kommuneNavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.VervKode, obj["vervKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.VervNavn, obj["vervNavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.OrganKode, obj["organKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.OrganNavn, obj["organNavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.KomPeriodeKode, obj["komPeriodeKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.KomPeriodeTekst, obj["komPeriodeTekst"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonKommunaleVervOutput.Merknad, obj["merknad"].ToString(), context, row);

                    row.SetInitialState(context.Model);
                }


                // Count is the number of elements received, including any skipped because AddRow
                // gave null.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }
    /// <summary>
    /// Holds no list of its own; the getter and setter pass straight through to the prefill
    /// instance, and the Editor attribute selects OutputFieldEditor for the municipal-role output
    /// type.
    /// </summary>
    public class GarmezoPersonKommunaleVervPropertyGridObject : PropertyGridObjectBase<GarmezoPersonKommunaleVervPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonKommunaleVervOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonKommunaleVervOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }
}
