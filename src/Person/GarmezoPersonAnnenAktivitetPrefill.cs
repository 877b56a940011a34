/*
 * Builds rows of a person's other activities in a form from a JSON list returned by a web API.
 * Trigger takes the initials from a configuration override, or from Helper with the context when
 * no override is set, and appends them to the "EposApiBaseUrl" setting. It fetches the array and
 * sorts it on the "sortering" string. Each sorted object becomes one row from AddRow, with eight
 * fields copied in before SetInitialState is called for the model. The accompanying property grid
 * type gives a designer access to the prefill's OutputFields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace Garmezo.Preutfylling.Person
{
    /// <summary>
    /// PrefillIntegration
    /// </summary>
    [Serializable]
    [CustomField("Garmezo_List_Person_AnnenAktivitet", typeof(GarmezoPersonAnnenAktivitetPropertyGridObject))]
    public class GarmezoPersonAnnenAktivitetPrefill : NoInputPrefillIntegrationBase<GarmezoPersonAnnenAktivitetOutput>
    {
        /// <summary>
        /// Static logger shared across instances, used only for the debug lines written at the
        /// start and end of Trigger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonAnnenAktivitetPrefill>();
        
        #region Methods

        public async override Task Trigger(PrefillIntegrationContext context)
        {
            // The configured test initials win whenever the setting is non-empty; the context is
            // consulted through Helper only when it is empty or absent.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (string.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            string apiBase = WebConfigurationManager.AppSettings["EposApiBaseUrl"];
            // Joined without separators or escaping, so the base setting needs a trailing slash
            // and must be an absolute URI for new Uri to accept the result.
            string apiUrl = apiBase + "SkjemaData/Person/AnnenAktivitet/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // A failed status from GetStringAsync, or a body that is not a JSON array in
                // JArray.Parse, throws out of Trigger before any row is created.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));
                var listObjects = JArray.Parse(response);
                // String ordering, not numeric: "3", "12", "20" sort as "12", "20", "3". Objects
                // without "sortering" give null and come first. Equal keys keep their response
                // order.
                var sorted = new JArray(
                     listObjects.OrderBy(obj => (string)obj["sortering"]));

                foreach (var obj in sorted)
                {

                    var row = AddRow(GarmezoPersonAnnenAktivitetOutput.AnnenAktivitet, context);
                    // A null row means the object gets no fields; it is still included in the
                    // count logged afterwards.
                    if (row == null)
                        continue;

                    // Every key is looked up case-sensitively. An absent key throws when ToString
                    // is called on the null token, while a JSON null value is written as an empty
                    // string.
                    SetOutputValue(GarmezoPersonAnnenAktivitetOutput.UtdyrkeId, obj["utdyrkeId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonAnnenAktivitetOutput.NsdPersonId, obj["nsdPersonId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonAnnenAktivitetOutput.PersonId, obj["personId"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonAnnenAktivitetOutput.Type, obj["type"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonAnnenAktivitetOutput.Navn, obj["navn"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonAnnenAktivitetOutput.FraAar, obj["fraaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonAnnenAktivitetOutput.TilAar, obj["tilaar"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonAnnenAktivitetOutput.Merknad, obj["merknad"].ToString(), context, row);

                    // Called once the row holds all eight values.
                    row.SetInitialState(context.Model);
                }

                // The count is taken from the unsorted response array and includes skipped
                // objects.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// Exposes the prefill's OutputFields through a getter and setter that pass straight through,
    /// with the Garmezo category and a custom editor for the grid.
    /// </summary>
    public class GarmezoPersonAnnenAktivitetPropertyGridObject : PropertyGridObjectBase<GarmezoPersonAnnenAktivitetPrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonAnnenAktivitetOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonAnnenAktivitetOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }

}
