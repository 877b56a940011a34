/*
 * Fills a repeating family list in a form from an NPOS biography lookup. Trigger reads an employee
 * id from the configured input fields and lets a non-empty test id replace it. It then fetches the
 * biography through the base class's GetNposBiografi and adds one row for each child of its
 * "familie" token. Each row gets ten values copied from that child's JSON properties into the
 * mapped output fields, and then SetInitialState is called on it. PropertyGridObject keeps no
 * state of its own: it reads and writes the InputFields and OutputFields lists of the prefill it
 * edits.
 */
using Newtonsoft.Json.Linq;
using Garmezo.Preutfylling.NPOS;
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
using System.Runtime.Caching;
using eDocument.DocPoint.Klargjor;


namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [CustomField("NPOS_BiografiFamilie_MultipleInput_List", typeof(PropertyGridObject))]
    public class GarmezoBiografiFamilieMultipleInputPrefill : NposPrefill<GarmezoBiografiFamilieMultipleInputPrefill.PrefillInputData, GarmezoBiografiFamilieMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiFamilieMultipleInputPrefill>();

        public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiFamilieMultipleInputPrefill>
        {
            /// <summary>
            /// Angir kildefeltet (som inneholder oppslagsdata).
            /// </summary>
            [Category("Preutfylling"), Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
            [Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationInputField<PrefillInputData>> InputFields
            {
                // Passes straight through to the prefill's own list, so the grid and the prefill
                // share one input mapping.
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
            /// In Trigger, a non-empty TestEmployeeId value takes precedence over this one.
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
            /// Familie names the repeating list and is the value passed to AddRow; the members
            /// after it are the per-row columns.
            /// </summary>
            Familie,
            Id,
            DatoFra,
            DatoTil,
            Fornavn,
            Etternavn,
            Stilling,
            FoedtAar,
            Tilleggsopplysninger,
            Sortering,
            FamilieTypeId
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);

            // A non-empty test id wins. For example, EmployeeId "1001" with TestEmployeeId "2002"
            // looks up 2002, while an empty test id leaves 1001.
            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            // Without any id, nothing is fetched and no rows are added.
            if (string.IsNullOrEmpty(userId)) { return ; }
    
            var responseObj = await GetNposBiografi(context, userId);

            // The null-conditional covers a null response. A response without a "familie" property
            // also gives null, and either case ends the method before the count log.
            var familie = responseObj?.GetValue("familie");

            if (familie == null) return;

            // Enumerating the token visits its child tokens, so an array of three members yields
            // at most three rows.
            foreach (JToken medlem in familie)
            {
                var row = AddRow(PrefillOutputData.Familie, context);

                // A null row skips only this member; later members still get rows.
                if (row == null)
                {
                    continue;
                }

                Log.Debug("Setter familie list, Etternann ...:" + medlem["etternavn"]);

                // Each value is the token's string form, so a number such as 1985 becomes "1985"
                // and a JSON null becomes an empty string. DatoFra and DatoTil are read from the
                // keys "fraAar" and "tilAar".
                SetOutputValue(PrefillOutputData.Id, medlem["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.DatoFra, medlem["fraAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.DatoTil, medlem["tilAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Fornavn, medlem["fornavn"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Etternavn, medlem["etternavn"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Stilling, medlem["stilling"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.FoedtAar, medlem["foedtAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Tilleggsopplysninger, medlem["tilleggsopplysninger"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Sortering, medlem["sortering"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.FamilieTypeId, medlem["familietypeId"].ToString(), context, row);

                // Runs once all ten values are on the row, passing the form model from the
                // context.
                row.SetInitialState(context.Model);
            }

            // Counts every child of "familie", including members skipped because AddRow returned
            // null, so the count can exceed the rows actually added.
            Log.Debug("Trigger() slutt - familie list - Count: " + familie.ToList().Count.ToString());
        }
    }
}
