/*
 * Loads a person's financial interests from a web API into rows of a repeating form section.
 * Trigger resolves the initials from the "Garmezo_test_initialer" setting, or from Helper with the
 * context when that setting is empty, and calls the OkonomiskInteresse endpoint under the base
 * URL. Objects are handled in response order: each gets a row from AddRow, two fields, and a
 * SetInitialState call with the model. The property grid class forwards the prefill's OutputFields
 * to a designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument.Controls;
using eDocument.Integration;
using eDocument.Integration.Prefill;
using eDocument.Integration.Prefill.DataManagement;
using eDocument.Core;
using eDocument.Core.Cache;
using eDocument.Core.Data;
using eDocument.Core.Help;
using eDocument.Core.DataManagement;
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
    [CustomField("Garmezo_List_Person_OkonomiskInteresse", typeof(GarmezoPersonOkonomiskInteressePropertyGridObject))]
    public class GarmezoPersonOkonomiskInteressePrefill : NoInputPrefillIntegrationBase<GarmezoPersonOkonomiskInteresseOutput>
    {
        /// <summary>
        /// Static logger shared by every instance; only the end of Trigger writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonOkonomiskInteressePrefill>();
        
        #region Methods

        public async override Task Trigger(PrefillIntegrationContext context)
        {
            // The configured value takes priority when it is non-empty; otherwise the initials
            // come from Helper with the context.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (string.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }

            string apiBase = WebConfigurationManager.AppSettings["EposApiBaseUrl"];
            // The base setting needs a trailing slash and must be absolute, or new Uri fails. The
            // initials are appended without escaping.
            string apiUrl = apiBase + "SkjemaData/Person/OkonomiskInteresse/" + initials;

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // A non-success status throws here. A body that is not a JSON array makes the
                // parse below throw.
                var response = await httpClient.GetStringAsync(new Uri(apiUrl));
                var listObjects = JArray.Parse(response);

                // No sorting; rows follow the array order returned by the API.
                foreach (var obj in listObjects)
                {
                    var row = AddRow(GarmezoPersonOkonomiskInteresseOutput.OkonomiskInteresse, context);
                    // Skips objects for which AddRow returns no row.
                    if (row == null)
                        continue;

                    // A missing "interesse" or "tekst" key throws on ToString, while a JSON null
                    // becomes an empty string.
                    SetOutputValue(GarmezoPersonOkonomiskInteresseOutput.Interesse, obj["interesse"].ToString(), context, row);
                    SetOutputValue(GarmezoPersonOkonomiskInteresseOutput.Tekst, obj["tekst"].ToString(), context, row);

                    // Called after both fields are written.
                    row.SetInitialState(context.Model);
                }

                // Counts all returned objects, including skipped ones.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// Designer wrapper whose OutputFields property reads and replaces the prefill's list directly.
    /// </summary>
    public class GarmezoPersonOkonomiskInteressePropertyGridObject : PropertyGridObjectBase<GarmezoPersonOkonomiskInteressePrefill>
    {
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonOkonomiskInteresseOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonOkonomiskInteresseOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value; }
        }
    }

}
