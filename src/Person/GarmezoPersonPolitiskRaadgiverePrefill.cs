/*
 * Fetches a person's political adviser positions from an HTTP API and adds one table row per
 * returned record, filling its dates, role and department code and name. The person key comes from
 * the Garmezo_test_initialer setting, or from Helper.EnsureNameWithoutDomain with the context when
 * that is empty. Every element of the JSON array is used, in response order, and the property grid
 * class edits the prefill's OutputFields list directly.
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
    [CustomField("Garmezo_List_Person_PolitiskRaadgivere", typeof(GarmezoPersonPolitiskRaadgiverePropertyGridObject))]
    public class GarmezoPersonPolitiskRaadgiverePrefill : NoInputPrefillIntegrationBase<GarmezoPersonPolitiskRaadgivereOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPolitiskRaadgiverePrefill>();
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            // The base URL needs a trailing '/'; the key is appended unescaped.
            string apiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Person/PolitiskRaadgiver/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));

                // Parse throws unless the body is a JSON array; '[]' adds no rows.
                var listObjects = JArray.Parse(response);

                foreach(var obj in listObjects)
                {
                    // A null row skips that record without writing its values, so the number of
                    // rows can be lower than the array count logged below.
                    IRowInstance row = this.AddRow(GarmezoPersonPolitiskRaadgivereOutput.PolitiskRaadgiver, context);
                    if (row == null)
                        continue;

                    // A record lacking one of these keys makes ToString throw on null, leaving
                    // that row partly filled and stopping the loop.
                    this.SetOutputValue(GarmezoPersonPolitiskRaadgivereOutput.FraDato, obj["fradato"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonPolitiskRaadgivereOutput.TilDato, obj["tildato"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonPolitiskRaadgivereOutput.Verv, obj["verv"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonPolitiskRaadgivereOutput.DepKode, obj["depKode"].ToString(), context, row);
                    this.SetOutputValue(GarmezoPersonPolitiskRaadgivereOutput.DepNavn, obj["depNavn"].ToString(), context, row);
                    // Called only after all five values are written to the row.
                    row.SetInitialState(context.Model);
                }

                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
    }

    public class GarmezoPersonPolitiskRaadgiverePropertyGridObject : PropertyGridObjectBase<GarmezoPersonPolitiskRaadgiverePrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonPolitiskRaadgivereOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonPolitiskRaadgivereOutput>> OutputFields
        {
            // Pass-through to the prefill's own list.
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }
}
