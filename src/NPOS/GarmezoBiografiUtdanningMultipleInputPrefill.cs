using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading.Tasks;
using Common.Logging;
using eDocument.Common.Logging;
using eDocument.Core;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using eDocument.DocPoint.Klargjor;

namespace Garmezo.Preutfylling.NPOS
{
    /// <summary>
    /// Fills a single field from the NPOS biography lookup. Nothing is written when no id is given
    /// or when the response lacks the value.
    /// </summary>
    [Serializable]
    [CustomField("NPOS_BiografiUtdanning_MultipleInput_obj", typeof(PropertyGridObject))]
    public class GarmezoBiografiUtdanningMultipleInputPrefill : NposPrefill<GarmezoBiografiUtdanningMultipleInputPrefill.PrefillInputData, GarmezoBiografiUtdanningMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiUtdanningMultipleInputPrefill>();
        /// <summary>
        /// Konfigurasjonsklassen for oppslagsfeltet (property grid control).
        /// </summary>
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiUtdanningMultipleInputPrefill>
        {
            /// <summary>
            /// Angir kildefeltet (som inneholder oppslagsdata).
            /// </summary>
            [Category("Preutfylling"), Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
            [Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationInputField<PrefillInputData>> InputFields
            {
                // Both properties forward to PrefillIntegration and hold no state of their own, so
                // the grid edits the integration's own lists.
                get { return PrefillIntegration.InputFields; }
                set { PrefillIntegration.InputFields = value; }
            }

            /// <summary>
            /// Angir hvilke felter som skal preutfylles inkludert hvilke data. 
            /// </summary>
            [Category("Preutfylling"), Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }

        /// <summary>
        /// PrefillInputData inneholder oppsettet av de ulike innparameterene som skal gjøres tilgjengelig for konfigurering (i.e. hvilke data feltene som inngår i oppslaget skal hente seg fra).
        /// </summary>
        public enum PrefillInputData
        {
            EmployeeId,
            TestEmployeeId,
        }

        /// <summary>
        /// PrefillOutputData inneholder oppsettet av de ulike utdataingene som skal kunne bli resultatet av oppslaget i NPOS (i.e. hvilke felter det skal være lov å konfigurere med NPOS som datakilde).
        /// </summary>
        public enum PrefillOutputData
        {
            HoeyesteFullfoerteUtdanning
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);

            // A non-empty test id always overrides the employee id. For example, EmployeeId "e1"
            // with TestEmployeeId "t1" looks up "t1".
            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            // With neither id set, no lookup is made and the output keeps its current value.
            if (string.IsNullOrEmpty(userId)) { return; }

            var responseObj = await GetNposBiografi(context, userId);

            // The cast gives null when "utdanninger" is missing or is not an object, and then the
            // output is left unset.
            JObject utdanninginfo = responseObj?.GetValue("utdanninger") as JObject;

            var hoeyesteFullfoerteUtdanning = utdanninginfo?.GetValue("hoeyesteFullfoerteUtdanning");

            if (hoeyesteFullfoerteUtdanning != null)
            {
                // Parent is the JProperty holding the value, and its First child is that same
                // value, so this writes the value's own text. An object or array would be written
                // as JSON text.
                SetOutputValue(PrefillOutputData.HoeyesteFullfoerteUtdanning, hoeyesteFullfoerteUtdanning.Parent.First.ToString(), context);
            }
            Log.Debug("Trigger() slutt - Hent høyestefullførteutdanning, userID: " + userId);
        }
    }
}
