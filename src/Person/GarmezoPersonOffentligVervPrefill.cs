/*
 * Fills the OffentligVerv list of the form with rows fetched as JSON from the
 * SkjemaData/Person/PersonOffentligVerv endpoint of the Epos API. Trigger works out the person's
 * initials, builds the URL from the EposApiBaseUrl setting, downloads a JSON array and adds one
 * row per element, copying eleven properties into that row's output fields. The property grid
 * object is paired with the prefill through CustomFieldAttribute, and lets a designer choose the
 * output fields by reading and writing the prefill's own OutputFields list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument;
using eDocument.Controls;
using eDocument.Core;
using eDocument.Core.Extensions;
using eDocument.Integration.Prefill;
using eDocument.Services;
using eDocument.Services.Addin;
using eDocument.Services.Addin.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Common.Logging;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomFieldAttribute("Garmezo_List_Person_OffentligVerv", typeof(GarmezoPersonOffentligVervPropertyGridObject))]
    public class GarmezoPersonOffentligVervPrefill : NoInputPrefillIntegrationBase<GarmezoPersonOffentligVervOutput>
    {
        /// <summary>
        /// One static logger is shared by every instance; it records the URL called and the element
        /// count.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonOffentligVervPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty Garmezo_test_initialer setting replaces the lookup, so every form then
            // fetches the same person.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                // Reached only when the setting is missing or empty;
                // Helper.EnsureNameWithoutDomain then supplies the initials from the context.
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            // Plain concatenation, so EposApiBaseUrl must end with a slash: a base ending in api/
            // with initials ABC gives api/SkjemaData/Person/PersonOffentligVerv/ABC.
            string apiUrl =
                WebConfigurationManager.AppSettings["EposApiBaseUrl"] +
                "SkjemaData/Person/PersonOffentligVerv/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // GetStringAsync throws HttpRequestException on a non-success status, so a failing
                // API adds no rows.
                string response = await httpClient.GetStringAsync(new Uri(apiUrl));

                // The body must be a JSON array; an object or invalid JSON makes JArray.Parse
                // throw before any row exists.
                JArray listObjects = JArray.Parse(response);


                foreach (var obj in listObjects)
                {
                    // Every element asks for a new row in the Yrke list output; when AddRow
                    // returns null that element is skipped, yet it still counts in the closing log
                    // line.
                    var row = AddRow(GarmezoPersonOffentligVervOutput.Yrke, context);
 
                    if (row == null) continue;
                    // Each key must exist and match case exactly: a missing key gives a null token
                    // and ToString throws, leaving earlier rows in place, while a JSON null value
                    // gives an empty string.
                    SetOutputValue(GarmezoPersonOffentligVervOutput.OffVervId, obj["offVervId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.NivaaKode, obj["nivaaKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.NivaaNavn, obj["nivaaNavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.Verv, obj["verv"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.Nemd, obj["nemd"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.UtvalgsNummer, obj["utvalgsnr"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.Sted, obj["sted"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.HovedYrke, obj["hovedyrke"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOffentligVervOutput.Merknad, obj["merknad"].ToString(), context, row);

                    // Called only after all eleven fields of the row are set, with the form's
                    // model.
                    row.SetInitialState(context.Model);
                }
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }

    }
    /// <summary>
    /// Design-time wrapper; OutputFields passes straight through to the prefill, so edits in the
    /// grid change the prefill itself.
    /// </summary>
    public class GarmezoPersonOffentligVervPropertyGridObject : PropertyGridObjectBase<GarmezoPersonOffentligVervPrefill>
    {
        public GarmezoPersonOffentligVervPropertyGridObject()
            : base()
        {
        }


        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonOffentligVervOutput>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<eDocument.Controls.PrefillIntegrationOutputField<GarmezoPersonOffentligVervOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value;}
        }
    }

}
