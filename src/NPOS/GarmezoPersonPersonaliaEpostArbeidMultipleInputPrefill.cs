/*
 * Fills a repeating list of work e-mail rows from the same personal-data lookup used for
 * addresses. Trigger resolves one identifier from four optional form inputs, letting a test id win
 * over the regular one. It sends that id with its type name to GetNposPersonalia. Each entry of
 * adresseKontaktinfo.epostArbeid becomes a row under the EpostArbeid output. Each row gets three
 * text fields and two option selections, after which SetInitialState is called on it.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Core.PrefillExecution;
using eDocument.Integration.Prefill;
using eDocument.Security;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [CustomField("NPOS_PersonaliaEpostArbeid_MultipleInput_List", typeof(PropertyGridObject))]
    public class GarmezoPersonPersonaliaEpostArbeidMultipleInputPrefill : NposPrefill<GarmezoPersonPersonaliaEpostArbeidMultipleInputPrefill.PrefillInputData, GarmezoPersonPersonaliaEpostArbeidMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPersonaliaEpostArbeidMultipleInputPrefill>();

        public class PropertyGridObject : PropertyGridObjectBase<GarmezoPersonPersonaliaEpostArbeidMultipleInputPrefill>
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

        public enum PrefillInputData
        {
            GlobalPersonId,
            KandidatId,
            TestGlobalPersonId,
            TestKandidatId
        }

        /// <summary>
        /// EpostArbeid names the repeating output that holds the rows, and the remaining members
        /// are fields within one row. KommunikasjonTypeId and OffentligTypeId are set by selecting
        /// an option.
        /// </summary>
        public enum PrefillOutputData
        {
            EpostArbeid,
            Id,
            Verdi,
            Merknad,
            KommunikasjonTypeId,
            OffentligTypeId
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string globalPersonId = GetInputValue(PrefillInputData.GlobalPersonId, context);
            string kandidatId = GetInputValue(PrefillInputData.KandidatId, context);
            string testGlobalPersonId = GetInputValue(PrefillInputData.TestGlobalPersonId, context);
            string testKandidatId = GetInputValue(PrefillInputData.TestKandidatId, context);

            Log.Debug("InputData: GlobalPersonID= " + globalPersonId);
            Log.Debug("InputData: KandidatId= " + kandidatId);
            Log.Debug("InputData: TestGlobalPersonId= " + testGlobalPersonId);
            Log.Debug("InputData: TestKandidatId= " + testKandidatId);

            // When none of the four identifiers has a value, the method returns after a debug log
            // and no lookup is made.
            if (string.IsNullOrEmpty(globalPersonId) && string.IsNullOrEmpty(kandidatId) && string.IsNullOrEmpty(testGlobalPersonId) && string.IsNullOrEmpty(testKandidatId))
            {
                Log.Debug("NPOS_PersonaliaEpostArbeid_MultipleInput_List - GlobalPersonId/testGlobalPersonId og KandidatId/testKandidatId er null, man må sende globalpersonid eller kandidatid");
                return;
            }

            // Precedence is GlobalPersonId before KandidatId in each pair, and a non-empty test id
            // replaces the regular one. Example: only KandidatId "K" and TestGlobalPersonId "T"
            // set gives "T".
            string userId = !string.IsNullOrEmpty(globalPersonId) ? globalPersonId :
                            !string.IsNullOrEmpty(kandidatId) ? kandidatId : string.Empty;

            string testUserId = !string.IsNullOrEmpty(testGlobalPersonId) ? testGlobalPersonId :
                                !string.IsNullOrEmpty(testKandidatId) ? testKandidatId : string.Empty;

            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            if (string.IsNullOrEmpty(userId))
            {
                Log.Debug("NPOS_PersonaliaEpostArbeid_MultipleInput_List - GlobalPersonId eller KandidatId er null, GlobalPersonId= " + globalPersonId + " KandidatId= " + kandidatId);
                return;
            }

            // This mirrors the precedence used for userId, so the type always names the id
            // actually sent. In the example above it gives "GlobalPersonId" for "T".
            string innloggetBrukerIdType = !string.IsNullOrEmpty(testGlobalPersonId) ? "GlobalPersonId" : !string.IsNullOrEmpty(testKandidatId) ? "KandidatId" :
                                           !string.IsNullOrEmpty(globalPersonId) ? "GlobalPersonId" : "KandidatId";

            JObject responseObj = await GetNposPersonalia(context, userId, innloggetBrukerIdType);
            // A missing reply, a missing adresseKontaktinfo or one that is not a JSON object all
            // end as a null epostArbeid, and the method then returns without adding rows.
            JObject adresseKontaktinfo = responseObj?.GetValue("adresseKontaktinfo") as JObject;
            JToken epostArbeid = adresseKontaktinfo?.GetValue("epostArbeid");

            if (epostArbeid == null) return;

            foreach (JToken epost in epostArbeid)
            {
                // When AddRow yields null, this e-mail is skipped and the loop moves on to the
                // next one.
                IRowInstance row = AddRow(PrefillOutputData.EpostArbeid, context);

                if (row == null)
                    continue;

                // Values are written into the row just added, which keeps each e-mail's fields
                // separate from the others.
                SetOutputValue(PrefillOutputData.Id, epost["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Verdi, epost["verdi"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Merknad, epost["merknad"].ToString(), context, row);
                SelectOutputOption(PrefillOutputData.KommunikasjonTypeId, epost["kommunikasjonTypeId"].ToString(), context, row);
                SelectOutputOption(PrefillOutputData.OffentligTypeId, epost["offentligTypeId"].ToString(), context, row);

                // Runs after all five fields are written to the row.
                row.SetInitialState(context.Model);
            }

            // The logged count is the size of the reply list, not the number of rows actually
            // added.
            Log.Debug("Trigger() slutt - Count: " + epostArbeid.ToList().Count);
        }
    }
}
