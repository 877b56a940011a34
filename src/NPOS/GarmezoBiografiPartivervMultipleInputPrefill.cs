/*
 * Fills a repeating form list with one row per party position in a person's NPOS biography.
 * Trigger chooses the user id, with the test input winning when it is set, and calls the inherited
 * GetNposBiografi. Unlike the education lists, it reads the top-level partiverv token, and it
 * copies nine values from each item into the row. PropertyGridObject exposes the input and output
 * mappings for the designer by passing them through to PrefillIntegration.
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
    [CustomField("NPOS_BiografiPartiverv_MultipleInput_List", typeof(GarmezoBiografiPartivervMultipleInputPrefill.PropertyGridObject))]
    public class GarmezoBiografiPartivervMultipleInputPrefill : NposPrefill<GarmezoBiografiPartivervMultipleInputPrefill.PrefillInputData, GarmezoBiografiPartivervMultipleInputPrefill.PrefillOutputData>
    {
        /// <summary>
        /// Class-wide logger, used only for debug output in Trigger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiPartivervMultipleInputPrefill>();

        /// <summary>
        /// Pure pass-through: InputFields and OutputFields read and write the lists on
        /// PrefillIntegration.
        /// </summary>
        public class PropertyGridObject : eDocument.Controls.PropertyGridObjectBase<GarmezoBiografiPartivervMultipleInputPrefill>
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
            /// new hides the inherited OutputFields so that the editor attribute typed to
            /// PrefillOutputData is attached here.
            /// </summary>
            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public new System.Collections.Generic.List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields { get { return PrefillIntegration.OutputFields; } set { PrefillIntegration.OutputFields = value; } }
        }

        /// <summary>
        /// Trigger lets a non-empty TestEmployeeId replace EmployeeId.
        /// </summary>
        public enum PrefillInputData
        {
            EmployeeId,
            TestEmployeeId
        }

        /// <summary>
        /// Partiverv is the only member with no value type and is the one passed to AddRow. The
        /// other nine are string columns, and Trigger fills all nine on every row.
        /// </summary>
        public enum PrefillOutputData
        {
            Partiverv,
            /// <summary>
            /// Id is filled from "id" and is the sole member marked Unique.
            /// </summary>
            [Unique]
            [ValueType(typeof(string))]
            Id,
            [Description("Partiorgan")]
            [ValueType(typeof(string))]
            Partiorgan, 
            [Description("Verv")]
            [ValueType(typeof(string))]
            Verv,
            [Description("DatoFra")]
            [ValueType(typeof(string))]
            DatoFra,
            [Description("DatoTil")]
            [ValueType(typeof(string))]
            DatoTil,
            [Description("Hovedyrke")]
            [ValueType(typeof(string))]
            Hovedyrke,
            [Description("Tilleggsopplysninger")]
            [ValueType(typeof(string))]
            Tilleggsopplysninger,
            [Description("Sortering")]
            [ValueType(typeof(string))]
            Sortering,
            [Description("PartinivaaId")]
            [ValueType(typeof(string))]
            PartinivaaId
        }


        /// <summary>
        /// Returns early with no rows when no user id is available or when the response lacks a
        /// partiverv token.
        /// </summary>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            var userId = this.GetInputValue(PrefillInputData.EmployeeId, context);

            // Example: employee "10" and test "20" fetch the biography of "20"; if the test value
            // is empty, "10" is used.
            var testUserId = this.GetInputValue(PrefillInputData.TestEmployeeId, context);
            if (!string.IsNullOrEmpty(testUserId))
                userId = testUserId;

            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            var responseObj = await this.GetNposBiografi(context, userId);

            // partiverv is read directly under the response root, not under utdanninger; a null
            // response makes this null through ?. and ends the call.
            JToken partiverv = responseObj?.GetValue("partiverv");

            if (partiverv == null) return;

            //Vise data i matrisen
            foreach (JToken item in partiverv)
            {
                // Each child of the partiverv token gets one row, which for a JSON array means
                // each element.
                var row = this.AddRow(PrefillOutputData.Partiverv, context);
                // A missing row causes only this item to be skipped.
                if (row == null)
                {
                    continue;
                }

                Log.Debug("Setter partiverv: " + item["partiorgan"]);
                // Each item must carry id, partiorgan, verv, fraAar, tilAar, hovedyrke,
                // tilleggsopplysninger, sortering and partinivaaId, because every value is passed
                // to ToString unchecked. fraAar and tilAar map to DatoFra and DatoTil.
                this.SetOutputValue(PrefillOutputData.Id, item["id"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.Partiorgan, item["partiorgan"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.Verv, item["verv"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.DatoFra, item["fraAar"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.DatoTil, item["tilAar"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.Hovedyrke, item["hovedyrke"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.Tilleggsopplysninger, item["tilleggsopplysninger"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.Sortering, item["sortering"].ToString(), context, row);
                this.SetOutputValue(PrefillOutputData.PartinivaaId, item["partinivaaId"].ToString(), context, row);
              
                // context.Model supplies the row's initial state after all nine columns are set.
                row.SetInitialState(context.Model);
            } // end foreach

            // The count covers every JSON item, including any whose AddRow returned null: five
            // items with two skipped still log 5.
            Log.Debug("Trigger() slutt - Partiverv - Count: " + partiverv.ToList().Count);
        } //end Trigger
    }

}
