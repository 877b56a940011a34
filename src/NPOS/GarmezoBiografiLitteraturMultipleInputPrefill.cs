/*
 * Fills a repeating literature list in a form from an NPOS biography lookup. Trigger picks the
 * employee id, with a non-empty test id taking its place, and fetches the biography through
 * GetNposBiografi from the base class. It then adds one row for each child of the "litteratur"
 * token. Each row receives nine values copied from the child's JSON properties, and
 * SetInitialState is called after they are set. The nested PropertyGridObject reads and writes the
 * prefill's own InputFields and OutputFields lists rather than copies of them.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using eDocument.Common.Logging;
using eDocument.Core;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using eDocument.DocPoint.Klargjor;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [CustomField("NPOS_BiografiLitteratur_MultipleInput_List", typeof(PropertyGridObject))]
    public class GarmezoBiografiLitteraturMultipleInputPrefill : NposPrefill<GarmezoBiografiLitteraturMultipleInputPrefill.PrefillInputData, GarmezoBiografiLitteraturMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiLitteraturMultipleInputPrefill>();

        public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiLitteraturMultipleInputPrefill>
        {
            /// <summary>
            /// Angir kildefeltet (som inneholder oppslagsdata).
            /// </summary>
            [Category("Preutfylling"), Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
            [Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationInputField<PrefillInputData>> InputFields
            {
                // Reads and writes the prefill's list directly, so an edit in the grid is what
                // Trigger later resolves input values against.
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
            /// <summary>
            /// Trigger uses this only when TestEmployeeId gives an empty value.
            /// </summary>
            EmployeeId,
            TestEmployeeId,
        }

        /// <summary>
        /// PrefillOutputData inneholder oppsettet av de ulike utdataingene som skal kunne bli resultatet av oppslaget i NPOS (i.e. hvilke felter det skal være lov å konfigurere med NPOS som datakilde).
        /// </summary>
        public enum PrefillOutputData
        {
            /// <summary>
            /// Litteratur identifies the list itself and is handed to AddRow; the remaining members
            /// are per-row columns.
            /// </summary>
            Litteratur,
            Id,
            Forfatter,
            Tittel,
            Forlag,
            Utgiversted,
            UtgivelsesAar,
            Tilleggsopplysninger,
            Sortering,
            LitteraturbidragtypeId
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);

            // For example, EmployeeId "1001" with TestEmployeeId "2002" fetches the biography for
            // 2002; with an empty test id it fetches 1001.
            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            // With no id from either input, the method ends without a lookup and adds no rows.
            if (string.IsNullOrEmpty(userId)) { return; }

            var responseObj = await GetNposBiografi(context, userId);

            // Both a null response and a response lacking "litteratur" give null here and end the
            // method.
            var litteratur = responseObj?.GetValue("litteratur");

            if (litteratur == null) return;

            // Each child token of "litteratur" becomes one row, so two contributions give two
            // rows.
            foreach (JToken bidrag in litteratur)
            {
                var row = AddRow(PrefillOutputData.Litteratur, context);

                // A null row drops only this contribution, and the loop moves on to the next one.
                if (row == null)
                {
                    continue;
                }

                Log.Debug("Setter litteratur list, Tittel ...: " + bidrag["tittel"]);

                // Values go in as each token's string form: a year 1999 becomes "1999", and a JSON
                // null becomes an empty string.
                SetOutputValue(PrefillOutputData.Id, bidrag["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Forfatter, bidrag["forfatter"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Tittel, bidrag["tittel"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Forlag, bidrag["forlag"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Utgiversted, bidrag["utgiversted"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.UtgivelsesAar, bidrag["utgivelsesAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Tilleggsopplysninger, bidrag["tilleggsopplysninger"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Sortering, bidrag["sortering"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.LitteraturbidragtypeId, bidrag["litteraturbidragtypeId"].ToString(), context, row);

                // Called after all nine values are set on the row, with the model from the
                // context.
                row.SetInitialState(context.Model);
            }

            // Counts all children of "litteratur", including any skipped for a null row, so it is
            // an upper bound on the rows added.
            Log.Debug("Trigger() slutt - litteratur - Count: " + litteratur.ToList().Count.ToString());
        }
    }
}
