/*
 * Fills a repeating group with one row per element of the styreverv token in a person's biography
 * record. The person id comes from EmployeeId unless TestEmployeeId is non-empty. The record is
 * fetched through the base class's GetNposBiografi, and each element becomes a row with eight
 * values before its initial state is set. The nested grid object lets the property grid edit both
 * the input and the output field mappings.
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
    [CustomField("NPOS_BiografiStyreverv_MultipleInput_List", typeof(PropertyGridObject))]
    [Serializable]
    public class GarmezoBiografiStyrevervMultipleInputPrefill : NposPrefill<GarmezoBiografiStyrevervMultipleInputPrefill.PrefillInputData, GarmezoBiografiStyrevervMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiStyrevervMultipleInputPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);

            // TestEmployeeId wins whenever it has text. EmployeeId "7" with TestEmployeeId ""
            // looks up 7; with TestEmployeeId "8" it looks up 8.
            if (!String.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            // No usable id means no request and no rows.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            var responseObj = await GetNposBiografi(context, userId);

            // Covers both a null response and a record that lacks styreverv; either way Trigger
            // returns without adding rows.
            var styreverv = responseObj?.GetValue("styreverv");
            if (styreverv == null) return;

            foreach (var styrevervObj in styreverv)
            {
                IRowInstance row = AddRow(PrefillOutputData.Styreverv, context);
                // A null row skips only this element; the remaining elements are still processed.
                if (row == null)
                {
                    continue;
                }

                // The null-conditional here keeps the log line from throwing, but the
                // SetOutputValue lookups below have none. An element missing any of their keys
                // throws at ToString and stops the loop.
                Log.Debug("Setter styreverv list, institusjon: " + styrevervObj["institusjon"]?.ToString());

                SetOutputValue(PrefillOutputData.Id, styrevervObj["id"].ToString(), context, row);
                // fraAar and tilAar fill the DatoFra and DatoTil outputs with the raw token text.
                SetOutputValue(PrefillOutputData.DatoFra, styrevervObj["fraAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.DatoTil, styrevervObj["tilAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Institusjon, styrevervObj["institusjon"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Tilleggsopplysninger, styrevervObj["tilleggsopplysninger"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Sortering, styrevervObj["sortering"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Hovedyrke, styrevervObj["hovedyrke"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.StyrevervtypeId, styrevervObj["styrevervtypeId"].ToString(), context, row);


                // Called last, after all eight values for this row are set.
                row.SetInitialState(context.Model);
            }

            // Re-enumerates styreverv for the count, so skipped elements are included in it.
            Log.Debug(string.Format("Trigger() slutt - styreverv - Count: {0}", styreverv.ToList().Count.ToString()));
        }

        [Serializable]
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiStyrevervMultipleInputPrefill>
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
        /// Styreverv identifies the row group passed to AddRow; the rest identify per-row values.
        /// </summary>
        public enum PrefillOutputData
        {
            Styreverv,
            Id,
            DatoFra,
            DatoTil,
            Institusjon,
            Tilleggsopplysninger,
            Sortering,
            Hovedyrke,
            StyrevervtypeId
        }
    }
}
