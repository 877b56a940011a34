/*
 * Registers a list field whose prefill makes no changes: Trigger only writes a debug log line and
 * adds no options, rows or values. The nested grid object still exposes the integration's output
 * field mapping, for the single Utvalg output, so it can be edited in a property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading.Tasks;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Common.Logging;
using Newtonsoft.Json.Linq;

namespace Garmezo.Preutfylling.NPOS
{
    [CustomField("NPOS_BiografiOffentligutvalginstitusjoner_MultipleInput_List", typeof(GarmezoBiografiOffentligutvalginstitusjonerGridObject))]
    [Serializable]
    public class GarmezoBiografiOffentligutvalginstitusjonerMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiOffentligutvalginstitusjonerMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiOffentligutvalginstitusjonerMultipleInputPrefill>();

        /// <summary>
        /// Marked async but contains no await, so it runs synchronously and returns a finished
        /// task, leaving the form unchanged.
        /// </summary>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            Log.Debug("Trigger() slutt - offentligutvalginstitusjoner er tatt vekk, den skal ikke brukes lengre. ");
        }

        [Serializable]
        public class GarmezoBiografiOffentligutvalginstitusjonerGridObject : PropertyGridObjectBase<GarmezoBiografiOffentligutvalginstitusjonerMultipleInputPrefill>
        {
            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                // Reads and writes straight through to the owning integration's OutputFields, so
                // the grid object keeps no state of its own.
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }
 
        public enum PrefillOutputData
        {
            Utvalg
        }
    }
}
