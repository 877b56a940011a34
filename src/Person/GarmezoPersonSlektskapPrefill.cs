/*
 * Fills one relationship text field for a person from the first element of a JSON array returned
 * by an HTTP service. Trigger resolves the person key, calls the Slektskap path and writes the
 * slektskap property without creating rows. Any further elements are ignored. The property grid
 * object passes the prefill's OutputFields list through for editing.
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
    [CustomField("Garmezo_Hent_Person_Slektskap", typeof(GarmezoPersonSlektskapPropertyGridObject))]
    public class GarmezoPersonSlektskapPrefill : NoInputPrefillIntegrationBase<GarmezoPersonSlektskapOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonSlektskapPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Used unless empty; the empty case is handed with the context to
            // Helper.EnsureNameWithoutDomain for the key.
            string initials = WebConfigurationManager.AppSettings[
                "Garmezo_test_initialer"];

            if (String.IsNullOrEmpty(initials))
                initials = Helper.EnsureNameWithoutDomain(initials, context);

            // The path and key are joined straight onto the base, so the base needs its trailing
            // slash.
            string url = WebConfigurationManager.AppSettings["EposApiBaseUrl"] +
                         "SkjemaData/Person/Slektskap/" + initials;
            Log.Debug("Trigger() start - kaller: " + url);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent",
                    "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // A failed status throws and leaves the field unset.
                var response = await httpClient.GetStringAsync(new Uri(url));

                var listObjects = JArray.Parse(response);
                // Null for an empty array, which skips the write below.
                var obj = listObjects.FirstOrDefault();

                if (obj != null)
                {
                    // The first element must have a slektskap key; without it the indexer gives
                    // null and ToString throws.
                    SetOutputValue(GarmezoPersonSlektskapOutput.SlektskapTekst, obj["slektskap"].ToString(), context);
                }


                // Reports all elements received, though at most one is used.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }
    /// <summary>
    /// No storage of its own; OutputFields reads and writes the prefill's list.
    /// </summary>
    public class GarmezoPersonSlektskapPropertyGridObject : PropertyGridObjectBase<GarmezoPersonSlektskapPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonSlektskapOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonSlektskapOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }
}
