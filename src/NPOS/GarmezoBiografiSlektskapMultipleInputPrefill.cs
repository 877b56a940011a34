/*
 * Fills a repeating panel with one row per kinship entry from a person's NPOS biography. Trigger
 * chooses the employee id, letting a non-empty test id replace it. It then fetches the biography
 * through GetNposBiografi, walks its "slektskap" entries, and copies id, slektskap and sortering
 * into a new row for each. The nested PropertyGridObject exposes the integration's input and
 * output field mappings to the designer, keyed by the two enums.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Integration.Prefill.WSO2;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using eDocument.Integration.Prefill;

namespace Garmezo.Preutfylling.NPOS
{
    /// <summary>
    /// Biografi Slektskap preutfylling
    /// </summary>
    [Serializable]
    [eDocument.Controls.CustomField("NPOS_BiografiSlektskap_MultipleInput_List", typeof(GarmezoBiografiSlektskapMultipleInputPrefill.PropertyGridObject))]
    public class GarmezoBiografiSlektskapMultipleInputPrefill : NposPrefill<GarmezoBiografiSlektskapMultipleInputPrefill.PrefillInputData, GarmezoBiografiSlektskapMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiSlektskapMultipleInputPrefill>();
        
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            
            // A non-empty test id always wins over the real employee id. For example, with
            // EmployeeId "a" and TestEmployeeId "b", the lookup uses "b".
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);
            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }
            
            // With neither id set, nothing is fetched and no rows are added.
            if (string.IsNullOrEmpty(userId)) return;

            var responseObj = await this.GetNposBiografi(context, userId);
            // Returns quietly when the response is null or has no "slektskap" property.
            var slektskap = responseObj?.GetValue("slektskap");
            if (slektskap == null) return;

            foreach (JToken obj in slektskap)
            {
                var row = AddRow(PrefillOutputData.SlektskapPanel, context);
                
                // When no row comes back for an entry, that entry is skipped and the loop goes on
                // with the next one.
                if (row is null)
                    continue;

                Log.Debug("Setter Slektskap list, slektskap ...:" + obj["slektskap"]?.ToString());

                // The indexer returns null for a missing property, so each entry must carry id,
                // slektskap and sortering, or ToString throws. Only the debug line above guards
                // with ?..
                SetOutputValue(PrefillOutputData.Id, obj["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Slektskap, obj["slektskap"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Sortering, obj["sortering"].ToString(), context, row);
                row.SetInitialState(context.Model);
            }

            // The count covers every entry in the array, including entries whose row came back
            // null.
            Log.Debug("Trigger() slutt - Slektskap list - Count: " + slektskap.ToList().Count);
        }

        public enum PrefillInputData
        {
            EmployeeId,
            TestEmployeeId
        }

        public enum PrefillOutputData
        {
            SlektskapPanel,
            Id,
            Slektskap,
            Sortering
        }
        
        /// <summary>
        /// Preutfylling property grid object.
        /// </summary>
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiSlektskapMultipleInputPrefill>
        {
            [Category("Preutfylling")]
            [Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
            [Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(System.Drawing.Design.UITypeEditor))]
            public List<PrefillIntegrationInputField<PrefillInputData>> InputFields
            {
                get { return PrefillIntegration.InputFields; }
                set { PrefillIntegration.InputFields = value; }
            }
            
            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(System.Drawing.Design.UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }
    }
}
