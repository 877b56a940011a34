/*
 * Fetches a person's positions held before election from an HTTP API and adds one table row per
 * returned record with ten values such as year, position type, occupation and organisation name.
 * The person key is the Garmezo_test_initialer setting or, when that is empty, the result of
 * Helper.EnsureNameWithoutDomain for the context. Every element of the JSON array becomes a row,
 * in response order, and the property grid class edits the prefill's OutputFields list directly.
 */
using eDocument.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Logging;
using eDocument.Integration.Prefill;
using System.Web.Configuration;
using System.Web;
using System.ComponentModel;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomField("Garmezo_List_Person_StillingFørValg", typeof(GarmezoPersonStillingFørValgPropertyGridObject))]
    public class GarmezoPersonStillingFørValgPrefill : NoInputPrefillIntegrationBase<GarmezoPersonStillingFørValgOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonStillingFørValgPrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty setting replaces the context-derived key on every call.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            // Joined without a separator, so EposApiBaseUrl must end with '/'.
            string apiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/StillingForValg/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // A non-success status throws here and no rows are added.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));

                var listObjects = JArray.Parse(response);

                foreach (var obj in listObjects)
                {
                    // If no row is returned the record is skipped, so fewer rows than records can
                    // result.
                    IRowInstance row = this.AddRow(GarmezoPersonStillingFørValgOutput.StillingForValg, context);
                    if (row == null)
                        continue;

                    // Key lookup is case-sensitive: this one is 'Type' with a capital letter while
                    // the rest start lowercase, and any key missing from a record makes ToString
                    // throw on null, leaving the row partly filled.
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.Type, obj["Type"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.Aar, obj["aar"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.StillingTypeKode, obj["stillingTypeKode"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.StillingType, obj["stillingType"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.YrkeTittel, obj["yrkeTittel"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.YrkeBeskrivelse, obj["yrkeBeskrivelse"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.YrkeTypeKode, obj["yrkeTypeKode"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.FoeretterId, obj["foeretterId"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.YrkeType, obj["yrkeType"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonStillingFørValgOutput.OrgNavn, obj["orgNavn"].ToString(), context, row);
                    // Runs only once all ten values are set on the row.
                    row.SetInitialState(context.Model);
                }

                // The count is of records received, not rows added.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }

    public class GarmezoPersonStillingFørValgPropertyGridObject : PropertyGridObjectBase<GarmezoPersonStillingFørValgPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonStillingFørValgOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonStillingFørValgOutput>> OutputFields
        {
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }
}
