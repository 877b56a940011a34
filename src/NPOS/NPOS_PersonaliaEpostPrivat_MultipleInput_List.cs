/*
 * Fills a repeating group in an eDocument form with the "epostPrivat" entries from the NPOS
 * personalia lookup. Trigger reads up to four ids from the configured input fields and picks one
 * id and its id type, with the test ids taking priority. It then calls GetNposPersonalia and walks
 * the "adresseKontaktinfo"."epostPrivat" array of the returned JSON. For each array element it
 * adds one row, writing id, verdi and merknad as values and the two type ids as option selections.
 * The nested PropertyGridObject lets a form designer choose which fields feed the lookup and which
 * receive each value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garmezo.Preutfylling.NPOS
{
    /// <summary>
    /// Registers the prefill under the key "NPOS_PersonaliaEpostPrivat_MultipleInput_List", with
    /// the nested PropertyGridObject as its design-time settings type.
    /// </summary>
    [Serializable]
    [CustomField("NPOS_PersonaliaEpostPrivat_MultipleInput_List", typeof(PropertyGridObject))]
    public class GarmezoPersonPersonaliaEpostPrivatMultipleInputPrefill : NposPrefill<GarmezoPersonPersonaliaEpostPrivatMultipleInputPrefill.PrefillInputData, GarmezoPersonPersonaliaEpostPrivatMultipleInputPrefill.PrefillOutputData>
    {
        /// <summary>
        /// One logger shared by every instance of this prefill.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPersonaliaEpostPrivatMultipleInputPrefill>();

        /// <summary>
        /// Returns without adding any row when no id is given, when the lookup result is null, or
        /// when there is no "adresseKontaktinfo" object or no "epostPrivat" entry in it.
        /// </summary>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            var globalPersonId = GetInputValue(PrefillInputData.GlobalPersonId, context);
            var kandidatId = GetInputValue(PrefillInputData.KandidatId, context);
            var testGlobalPersonId = GetInputValue(PrefillInputData.TestGlobalPersonId, context);
            var testKandidatId = GetInputValue(PrefillInputData.TestKandidatId, context);

            Log.Debug("InputData: GlobalPersonID= " + globalPersonId);
            Log.Debug("InputData: KandidatId= " + kandidatId);
            Log.Debug("InputData: TestGlobalPersonId= " + testGlobalPersonId);
            Log.Debug("InputData: TestKandidatId= " + testKandidatId);

            // With all four ids empty there is nothing to look up, so the form is left unchanged.
            if (String.IsNullOrEmpty(globalPersonId) && String.IsNullOrEmpty(kandidatId) && string.IsNullOrEmpty(testGlobalPersonId) && string.IsNullOrEmpty(testKandidatId))
            {
                Log.Debug("NPOS_PersonaliaEpostPrivat_MultipleInput_List - GlobalPersonId/testGlobalPersonId og KandidatId/testKandidatId er null, man må sende globalpersonid eller kandidatid");
                return;
            }

            // Real ids resolve first, global person id before kandidat id, and then any test id
            // replaces the result; e.g. globalPersonId "A" with testKandidatId "T" gives userId
            // "T".
            var userId = !String.IsNullOrEmpty(globalPersonId) ? globalPersonId : !String.IsNullOrEmpty(kandidatId) ? kandidatId : String.Empty;
            var testUserId = !string.IsNullOrEmpty(testGlobalPersonId) ? testGlobalPersonId : !string.IsNullOrEmpty(testKandidatId) ? testKandidatId : string.Empty;

            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            if (string.IsNullOrEmpty(userId))
            {
                Log.Debug($"NPOS_PersonaliaEpostPrivat_MultipleInput_List - GlobalPersonId eller KandidatId er null, GlobalPersonId= {globalPersonId} KandidatId= {kandidatId}");
                return;
            }

            // The id type follows the same priority as the id, so the example above gives
            // "KandidatId"; with only globalPersonId set it is "GlobalPersonId", and "KandidatId"
            // is the fallback when only kandidatId is set.
            var innloggetBrukerIdType = !string.IsNullOrEmpty(testGlobalPersonId) ? "GlobalPersonId" : !string.IsNullOrEmpty(testKandidatId) ? "KandidatId" : !String.IsNullOrEmpty(globalPersonId) ? "GlobalPersonId" : "KandidatId";

            var responseObj = await GetNposPersonalia(context, userId, innloggetBrukerIdType);

            // The "as JObject" cast turns a missing or non-object "adresseKontaktinfo" into null,
            // which ends the method at the next check.
            var adresseKontaktinfo = responseObj?.GetValue("adresseKontaktinfo") as JObject;
            var epostPrivat = adresseKontaktinfo?.GetValue("epostPrivat");
            if (epostPrivat == null) return;
            // Each child token of "epostPrivat" becomes one row, so an empty array adds no rows.
            foreach (var item in epostPrivat)
            {
                var row = AddRow(PrefillOutputData.EpostPrivat, context);
                // An element whose row cannot be added is skipped, and none of its values are
                // written.
                if (row == null) continue;

                SetOutputValue(PrefillOutputData.Id, item["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Verdi, item["verdi"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Merknad, item["merknad"].ToString(), context, row);
                // The two type ids go through SelectOutputOption rather than SetOutputValue, so
                // they are applied as option choices instead of plain text.
                SelectOutputOption(PrefillOutputData.KommunikasjonTypeId, item["kommunikasjonTypeId"].ToString(), context, row);
                SelectOutputOption(PrefillOutputData.OffentligTypeId, item["offentligTypeId"].ToString(), context, row);

                // Runs last for each row, after all five of its values are in place.
                row.SetInitialState(context.Model);
            }

            // The logged count is the number of array elements, which includes any that were
            // skipped because AddRow returned null.
            Log.Debug($"Trigger() slutt - Count: {epostPrivat.ToList().Count.ToString()}");
        }


        /// <summary>
        /// EpostPrivat names the repeating group passed to AddRow; the other five members name the
        /// columns filled in each row.
        /// </summary>
        public enum PrefillOutputData
        {
            EpostPrivat,
            Id,
            Verdi,
            Merknad,
            KommunikasjonTypeId,
            OffentligTypeId
        }


        /// <summary>
        /// The lookup ids read by Trigger; when set, the two test ids override the other two.
        /// </summary>
        public enum PrefillInputData
        {
            GlobalPersonId,
            KandidatId,
            TestGlobalPersonId,
            TestKandidatId
        }


        /// <summary>
        /// Design-time view of the prefill's settings. Both properties read and write the
        /// PrefillIntegration lists directly, so an edit here changes the integration itself, and
        /// their editors take the selectable entries from the enums above.
        /// </summary>
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoPersonPersonaliaEpostPrivatMultipleInputPrefill>
        {
            [Category("Preutfylling")]
            [Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
            [Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationInputField<PrefillInputData>> InputFields
            {
                get => PrefillIntegration.InputFields;
                set => PrefillIntegration.InputFields = value;
            }
            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                get => PrefillIntegration.OutputFields;
                set => PrefillIntegration.OutputFields = value;
            }
        }

    }
}
