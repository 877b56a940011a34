/*
 * Fills a repeating table of a person's civil-status history from an HTTP service that returns a
 * JSON array, with no form input. Trigger resolves the person key, requests the Sivilstatus path
 * and adds one row per array element. Twelve properties go into each row before SetInitialState is
 * called on it. The property grid object passes the prefill's OutputFields list through for
 * editing.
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
    [CustomField("Garmezo_List_Person_Sivilstatus", typeof(GarmezoPersonSivilstatusPropertyGridObject))]
    public class GarmezoPersonSivilstatusPrefill : NoInputPrefillIntegrationBase<GarmezoPersonSivilstatusOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonSivilstatusPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {

            // When this app setting is empty or absent, the key comes from
            // Helper.EnsureNameWithoutDomain, given that empty value and the context; otherwise
            // the configured value is used unchanged.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];

            if (string.IsNullOrEmpty(initials))
                initials = Helper.EnsureNameWithoutDomain(initials, context);

            // Plain concatenation: the base setting needs a trailing slash, and the key is not
            // escaped. Without a base setting, new Uri below throws on the relative string.
            string url = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/Sivilstatus/" + initials;
            Log.Debug("Trigger() start - kaller: " + url);

            using (var httpClient = new HttpClient())
            {
                // The same fixed browser-style User-Agent is sent on every request.
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // A non-success status throws here, before any row is added.
                var response = await httpClient.GetStringAsync(new Uri(url));

                var listObjects = JArray.Parse(response);

                foreach (var obj in listObjects)
                {
                    // Elements for which AddRow returns null get no row and no values.
                    var row = AddRow(GarmezoPersonSivilstatusOutput.Sivilstatus, context);
                    if (row == null)
                        continue;

                    // JSON keys and output names differ in places: nr fills SivilStatusNummer, and
                    // partnerFoedtAar and partnerDoedAar fill the two Dato fields. Any missing key
                    // throws on ToString and stops the loop.
                    SetOutputValue(GarmezoPersonSivilstatusOutput.SivilstatusId, obj["sivilstatusId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.SivilStatusNummer, obj["nr"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.InnStatus, obj["innstatus"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.UtStatus, obj["utstatus"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.InnAar, obj["innaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.UtAar, obj["utaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.PartnerEtternavn, obj["partnerEtternavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.PartnerFornavn, obj["partnerFornavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.PartnerStilling, obj["partnerStilling"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.PartnerFoedtDato, obj["partnerFoedtAar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.PartnerDoedDato, obj["partnerDoedAar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonSivilstatusOutput.Merknad, obj["merknad"].ToString(), context, row);

                    // Called once per added row, after all twelve values are set on it.
                    row.SetInitialState(context.Model);
                }


                // Logs how many elements arrived, not how many rows were added.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }
    /// <summary>
    /// Pass-through grid wrapper: changes to OutputFields land directly in the wrapped prefill.
    /// </summary>
    public class GarmezoPersonSivilstatusPropertyGridObject : PropertyGridObjectBase<GarmezoPersonSivilstatusPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonSivilstatusOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonSivilstatusOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }
}
