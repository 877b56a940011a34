/*
 * Fills the OrgVerv list of the form from the SkjemaData/Person/OrgVerv endpoint of the Epos API,
 * one row per element of the returned JSON array, with nine properties copied into each row.
 * Initials come from the Garmezo_test_initialer setting or, when it is empty, from
 * Helper.EnsureNameWithoutDomain. The property grid object exposes the prefill's OutputFields list
 * to the designer under the Garmezo category.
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
    [CustomFieldAttribute("Garmezo_List_Person_OrgVerv", typeof(GarmezoPersonOrgVervPropertyGridObject))]
    public class GarmezoPersonOrgVervPrefill : NoInputPrefillIntegrationBase<GarmezoPersonOrgVervOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonOrgVervPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // When set, this test value wins over the initials taken from the context.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            // EposApiBaseUrl needs a trailing slash, because the path is appended without a
            // separator.
            string apiUrl =
                WebConfigurationManager.AppSettings["EposApiBaseUrl"] +
                "SkjemaData/Person/OrgVerv/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);
            // A fresh HttpClient per call, disposed only after the loop has filled every row.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // A non-success status throws here, before any row is added.
                string response = await httpClient.GetStringAsync(new Uri(apiUrl));

                JArray listObjects = JArray.Parse(response);


                foreach (var obj in listObjects)
                {
                    // A null row means the element is skipped; it is still included in the count
                    // logged at the end.
                    var row = AddRow(GarmezoPersonOrgVervOutput.OrgVerv, context);
 
                    if (row == null) continue;
                    // The keys are matched case-sensitively against the JSON; a missing key throws
                    // on ToString and stops the loop, while rows already added stay.
                    SetOutputValue(GarmezoPersonOrgVervOutput.OrgVervId, obj["orgVervId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOrgVervOutput.NivaaKode, obj["nivaaKode"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOrgVervOutput.NivaaNavn, obj["nivaaNavn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOrgVervOutput.Verv, obj["verv"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOrgVervOutput.Institusjon, obj["institusjon"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOrgVervOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOrgVervOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOrgVervOutput.HovedYrke, obj["hovedyrke"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOrgVervOutput.Merknad, obj["merknad"].ToString(), context, row);

                    // Runs after the row's nine fields are set, with the form's model.
                    row.SetInitialState(context.Model);
                }
                // Reports the size of the response array, which can be larger than the number of
                // rows actually added.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }

    }
    /// <summary>
    /// Lets the designer edit which OrgVerv output fields are filled; the getter and setter use the
    /// prefill's list directly.
    /// </summary>
    public class GarmezoPersonOrgVervPropertyGridObject : PropertyGridObjectBase<GarmezoPersonOrgVervPrefill>
    {
        public GarmezoPersonOrgVervPropertyGridObject()
            : base()
        {
        }


        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonOrgVervOutput>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<eDocument.Controls.PrefillIntegrationOutputField<GarmezoPersonOrgVervOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value;}
        }
    }

}
