/*
 * Fills a repeating group with one row per element of the partimedlem token in a person's
 * biography record. Trigger takes the person id from EmployeeId, or from TestEmployeeId when that
 * is set, and fetches the record through the base class's GetNposBiografi. For each element it
 * adds a row, sets nine values on it and then records the row's initial state. The nested grid
 * object exposes both the input and the output field mappings to the property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Common.Logging;
using Newtonsoft.Json.Linq;

namespace Garmezo.Preutfylling.NPOS
{
    [CustomField("NPOS_BiografiPartimedlem_MultipleInput_List", typeof(PropertyGridObject))]
    [Serializable]
    public class GarmezoBiografiPartimedlemMultipleInputPrefill : NposPrefill<GarmezoBiografiPartimedlemMultipleInputPrefill.PrefillInputData, GarmezoBiografiPartimedlemMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiPartimedlemMultipleInputPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);

            // A non-empty TestEmployeeId overrides EmployeeId. For example, EmployeeId "123" with
            // TestEmployeeId "456" looks up 456, while an empty TestEmployeeId keeps 123.
            if (!String.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            // With neither id set, no lookup is made and the group is left untouched.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            var responseObj = await GetNposBiografi(context, userId);

            // The null-conditional covers a null response. A record without partimedlem also stops
            // here, before any row is added.
            var partimedlem = responseObj?.GetValue("partimedlem");
            if (partimedlem == null) return;

            foreach (var medlem in partimedlem)
            {
                IRowInstance row = AddRow(PrefillOutputData.Partimedlem, context);
                // When AddRow gives no row, that element is skipped and the loop moves on to the
                // next one.
                if (row == null)
                {
                    continue;
                }

                Log.Debug("Setter partinavn: " + medlem["partinavn"]?.ToString());

                // Unlike the log line above, these lookups have no null-conditional. A missing key
                // yields null, and ToString then throws, which ends Trigger partway through.
                SetOutputValue(PrefillOutputData.Id, medlem["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.PartiId, medlem["partiId"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Partinavn, medlem["partinavn"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.PartiKode, medlem["partiKode"].ToString(), context, row);
                // The year keys feed the date outputs: fraAar goes to DatoFra and tilAar to
                // DatoTil, as the raw token text.
                SetOutputValue(PrefillOutputData.DatoFra, medlem["fraAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.DatoTil, medlem["tilAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Merknad, medlem["merknad"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Tilleggsopplysninger, medlem["tilleggsopplysninger"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Sortering, medlem["sortering"].ToString(), context, row);

                // Runs only after all of the row's values are set.
                row.SetInitialState(context.Model);
            }

            // Enumerates partimedlem a second time to count every element, including any whose row
            // was skipped.
            Log.Debug(string.Format("Trigger() slutt - Partimedlem - Count: {0}", partimedlem.ToList().Count.ToString()));
        }

        [Serializable]
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiPartimedlemMultipleInputPrefill>
        {
            [Category("Preutfylling")]
            [Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
            [Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationInputField<PrefillInputData>> InputFields
            {
                get { return PrefillIntegration.InputFields; }
                set { PrefillIntegration.InputFields = value; }
            }

            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }

        public enum PrefillInputData
        {
            EmployeeId,
            TestEmployeeId
        }


        /// <summary>
        /// Partimedlem names the row group that AddRow adds to; the other members name the values
        /// set on each row.
        /// </summary>
        public enum PrefillOutputData
        {
            Partimedlem,
            Id,
            PartiId,
            Partinavn,
            PartiKode,
            DatoFra,
            DatoTil,
            Merknad,
            Tilleggsopplysninger,
            Sortering
        }
    }
}
