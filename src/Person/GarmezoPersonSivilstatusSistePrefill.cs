/*
 * Fills three single output fields for one person from the first element of a JSON array fetched
 * over HTTP. Trigger resolves the person key, requests the SivilstatusSiste path and uses the
 * overload of SetOutputValue without a row, so no table rows are created. Elements after the first
 * are ignored. The property grid object exposes the prefill's OutputFields list for editing.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomField("Garmezo_Hent_Person_SivilstatusSiste", typeof(GarmezoPersonSivilstatusSistePropertyGridObject))]
    public class GarmezoPersonSivilstatusSistePrefill : NoInputPrefillIntegrationBase<GarmezoPersonSivilstatusSisteOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonSivilstatusSistePrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // The configured value is used when non-empty; otherwise
            // Helper.EnsureNameWithoutDomain supplies the key from the empty value and the
            // context.
            string initials = WebConfigurationManager.AppSettings[
                "Garmezo_test_initialer"];

            if (String.IsNullOrEmpty(initials))
                initials = Helper.EnsureNameWithoutDomain(initials, context);

            // The base must end in a slash, since the path is joined directly and the key is not
            // escaped.
            string url = WebConfigurationManager.AppSettings["EposApiBaseUrl"] +
                         "SkjemaData/Person/SivilstatusSiste/" + initials;
            Log.Debug("Trigger() start - kaller: " + url);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent",
                    "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // A non-success status throws, so nothing is filled.
                var response = await httpClient.GetStringAsync(new Uri(url));

                var listObjects = JArray.Parse(response);
                // An empty array gives null here, and then no field is set; with several elements
                // only the first counts.
                var obj = listObjects.FirstOrDefault();

                if (obj != null)
                {
                    // These three keys must exist on the first element, or ToString throws on the
                    // null the indexer returns.
                    SetOutputValue(GarmezoPersonSivilstatusSisteOutput.SisteSivilstatus, obj["sisteSivilstatus"].ToString(), context);
                    SetOutputValue(GarmezoPersonSivilstatusSisteOutput.Nr, obj["nr"].ToString(), context);
                    SetOutputValue(GarmezoPersonSivilstatusSisteOutput.SivilStatusId, obj["sivilstatusId"].ToString(), context);
                }


                // Count can exceed one even though only one element was used.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }
    /// <summary>
    /// OutputFields forwards to the prefill, so edits change its list directly.
    /// </summary>
    public class GarmezoPersonSivilstatusSistePropertyGridObject : PropertyGridObjectBase<GarmezoPersonSivilstatusSistePrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonSivilstatusSisteOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonSivilstatusSisteOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }
}
