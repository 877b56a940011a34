/*
 * Populates a repeating form list with one row per education entry from a person's NPOS biography.
 * Trigger settles on a user id, with a non-empty test id taking priority, awaits GetNposBiografi,
 * and reads the utdanning token nested under utdanninger. Each element becomes a row with six
 * string columns copied from the JSON. PropertyGridObject is the designer's handle on the input
 * and output mappings, whose storage lives on PrefillIntegration.
 */
using eDocument.Controls;
using eDocument.Integration.Prefill;

using Newtonsoft.Json.Linq;

using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;

using Common.Logging;

namespace Garmezo.Preutfylling.NPOS
{
    [global::System.Serializable]
    [CustomField("NPOS_BiografiUtdanning_MultipleInput_List", typeof(GarmezoBiografiUtdanningListMultipleInputPrefill.PropertyGridObject))]
    public class GarmezoBiografiUtdanningListMultipleInputPrefill : NposPrefill<GarmezoBiografiUtdanningListMultipleInputPrefill.PrefillInputData, GarmezoBiografiUtdanningListMultipleInputPrefill.PrefillOutputData>
    {
        /// <summary>
        /// Shared static logger for this class, used at debug level only.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiUtdanningListMultipleInputPrefill>();

        /// <summary>
        /// Both properties delegate get and set to PrefillIntegration and store nothing themselves.
        /// </summary>
        public class PropertyGridObject : eDocument.Controls.PropertyGridObjectBase<GarmezoBiografiUtdanningListMultipleInputPrefill>
        {
            [Category("Preutfylling")]
            [Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
            [Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
            public System.Collections.Generic.List<PrefillIntegrationInputField<PrefillInputData>> InputFields
            {
                get { return PrefillIntegration.InputFields; }
                set { PrefillIntegration.InputFields = value; }
            }
            /// <summary>
            /// Hides the base OutputFields with new, so that the OutputFieldEditor for this class's
            /// output enum applies.
            /// </summary>
            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public new System.Collections.Generic.List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields { get { return PrefillIntegration.OutputFields; } set { PrefillIntegration.OutputFields = value; } }
        }

        /// <summary>
        /// Trigger falls back to EmployeeId only when TestEmployeeId is null or empty.
        /// </summary>
        public enum PrefillInputData
        {
            EmployeeId,
            TestEmployeeId
        }

        /// <summary>
        /// UtdanningRader is the member passed to AddRow and has no value type; the members after
        /// it are the string columns of each row.
        /// </summary>
        public enum PrefillOutputData
        {
            UtdanningRader,
            /// <summary>
            /// Only Id is marked Unique, and it takes the item's "id".
            /// </summary>
            [Unique]
            [ValueType(typeof(string))]
            Id,
            [Description("Arbeidsgiver")]
            [ValueType(typeof(string))]
            Utdannelse,
            [Description("Dato fra")]
            [ValueType(typeof(string))]
            DatoFra,
            [Description("Dato til")]
            [ValueType(typeof(string))]
            DatoTil,
            [Description("Hovedyrke")]
            [ValueType(typeof(string))]
            Tilleggsopplysninger,
            [Description("Sortering")]
            [ValueType(typeof(string))]
            Sortering
        }


        /// <summary>
        /// No fetch happens without a user id, and no rows are added when the response has no
        /// utdanninger object or no utdanning token inside it.
        /// </summary>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            //---------//
            //HENT DATA//
            //---------//
            var userId = this.GetInputValue(PrefillInputData.EmployeeId, context);

            // With EmployeeId "7" and TestEmployeeId "8", the lookup uses "8".
            var testUserId = this.GetInputValue(PrefillInputData.TestEmployeeId, context);
            if (!string.IsNullOrEmpty(testUserId))
                userId = testUserId;

            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            var responseObj = await this.GetNposBiografi(context, userId);
            // The as cast gives null when utdanninger is missing or is not a JSON object, and ?.
            // carries that null, or a null response, through to the return below.
            JObject utdanninginfo = responseObj?.GetValue("utdanninger") as JObject;
            JToken utdanning = utdanninginfo?.GetValue("utdanning");

            if (utdanning == null) return;

            //-----------------------------//
            //VISE DATA OG SETT UTFYLINGEN //
            //-----------------------------//
            foreach (JToken item in utdanning)
            {
                // The loop enumerates the token's children, one row per array element.
                var row = this.AddRow(PrefillOutputData.UtdanningRader, context);
                // A null row makes the loop skip this item and continue with the next.
                if (row == null)
                {
                    continue;
                }

                Log.Debug("Setter utdanning: " + item["utdannelse"]);
                // The keys id, utdannelse, fraAar, tilAar, tilleggsopplysninger and sortering must
                // all be present, since each value is converted with ToString without a null
                // check. fraAar goes to DatoFra and tilAar goes to DatoTil.
                this.SetOutputValue(PrefillOutputData.Id, item["id"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.Utdannelse, item["utdannelse"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.DatoFra, item["fraAar"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.DatoTil, item["tilAar"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.Tilleggsopplysninger, item["tilleggsopplysninger"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.Sortering, item["sortering"].ToString(), context, row);

                // The row's initial state is recorded from context.Model after its six columns are
                // filled.
                row.SetInitialState(context.Model);
            } // end foreach

            // This is the element count of the JSON token, not the number of rows added: four
            // items with one null AddRow log 4 and leave three rows.
            Log.Debug("Trigger() slutt - UtdanningList- Count: " + utdanning.ToList().Count);
        } //end Trigger
    }
}
