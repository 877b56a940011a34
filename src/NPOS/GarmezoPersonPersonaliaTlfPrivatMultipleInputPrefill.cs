/*
 * Fetches personal data for a person by global person id or candidate id and turns each private
 * phone entry under adresseKontaktinfo.tlfPrivat into a repeating output row. Id selection and
 * id-type derivation use the same precedence as the single-value personalia prefill: test ids over
 * real ids, and global person id over candidate id. Each phone entry gets a new row holding plain
 * values for id, number and remark, plus selected options for the two type ids. PropertyGridObject
 * exposes the field mappings to the designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Common.Logging;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [CustomField("NPOS_PersonaliaTlfPrivat_MultipleInput_List", typeof(GarmezoPersonPersonaliaTlfPrivatMultipleInputPrefill.PropertyGridObject))]
    public class GarmezoPersonPersonaliaTlfPrivatMultipleInputPrefill : NposPrefill<GarmezoPersonPersonaliaTlfPrivatMultipleInputPrefill.PrefillInputData, GarmezoPersonPersonaliaTlfPrivatMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPersonaliaTlfPrivatMultipleInputPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            //Henter ut InputData: 
            string globalPersonId = GetInputValue(PrefillInputData.GlobalPersonId, context);
            string kandidatId = GetInputValue(PrefillInputData.KandidatId, context);

            string testGlobalPersonId = GetInputValue(PrefillInputData.TestGlobalPersonId, context);
            string testKandidatId = GetInputValue(PrefillInputData.TestKandidatId, context);

            Log.Debug("InputData: GlobalPersonID= " + globalPersonId);
            Log.Debug("InputData: KandidatId= " + kandidatId);

            Log.Debug("InputData: TestGlobalPersonId= " + testGlobalPersonId);
            Log.Debug("InputData: TestKandidatId= " + testKandidatId);

            // Sjekk om både globalPersonId og kandidatId er null, og dermed ikke kan hente Personalia-data. 
            if (string.IsNullOrEmpty(globalPersonId) && string.IsNullOrEmpty(kandidatId) && string.IsNullOrEmpty(testGlobalPersonId) && string.IsNullOrEmpty(testKandidatId))
            {
                Log.Debug("NPOS_PersonaliaTlfPrivat_MultipleInput_List - GlobalPersonId/testGlobalPersonId og KandidatId/testKandidatId er null, man må sende globalpersonid eller kandidatid");
                return;
            }

            // Within the real pair and within the test pair, the global person id is taken before
            // the candidate id.
            string userId = !string.IsNullOrEmpty(globalPersonId) ? globalPersonId : (!string.IsNullOrEmpty(kandidatId) ? kandidatId : string.Empty);
            string testUserId = !string.IsNullOrEmpty(testGlobalPersonId) ? testGlobalPersonId : (!string.IsNullOrEmpty(testKandidatId) ? testKandidatId : string.Empty);

            // Dette relevant for test, og hardkodes evt i policyregler-parametre i dev
            if (!string.IsNullOrEmpty(testUserId))
            {
                // Any filled test id replaces the real one.
                userId = testUserId;
            }

            // Sjekk om både globalPersonId og kandidatId er null, og dermed ikke kan hente Personalia-data. 
            if (string.IsNullOrEmpty(userId))
            {
                Log.Debug("NPOS_PersonaliaTlfPrivat_MultipleInput_List - GlobalPersonId eller KandidatId er null, GlobalPersonId= " + globalPersonId + " KandidatId= " + kandidatId);
                return;
            }

            // Settes til enten GlobalPersonId eller KandidatId
            string innloggetBrukerIdType = !string.IsNullOrEmpty(testGlobalPersonId) ? "GlobalPersonId" : !string.IsNullOrEmpty(testKandidatId) ? "KandidatId" : (!string.IsNullOrEmpty(globalPersonId) ? "GlobalPersonId" : "KandidatId");

            // Henter respons fra NPOS-client
            var responseObj = await GetNposPersonalia(context, userId, innloggetBrukerIdType);
            // The as cast gives null when adresseKontaktinfo is not a JSON object. The
            // null-conditionals then carry that null through to tlfPrivat, and the method returns
            // without adding rows.
            var adresseKontaktinfo = responseObj?.GetValue("adresseKontaktinfo") as JObject;
            var tlfPrivat = adresseKontaktinfo?.GetValue("tlfPrivat");

            //Itererer gjennom alle mulige TLF-nummer som returneres fra NPOS
            if (tlfPrivat == null) return;
            // Enumerating the token walks its children, which is one child per phone entry when
            // tlfPrivat is an array.
            foreach (var item in tlfPrivat)
            {
                //Legger til en ny rad i outputtet
                IRowInstance row = AddRow(PrefillOutputData.TlfPrivat, context);

                //Setter verdier for hver rad (hvert nye TLF-nummer system sender oss)
                if (row == null) continue;
                SetOutputValue(PrefillOutputData.Id, item["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Verdi, item["verdi"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Merknad, item["merknad"].ToString(), context, row);
                // The two type ids are selected as options inside the row, using the overload that
                // takes a single value and a row, instead of being written as text.
                SelectOutputOption(PrefillOutputData.KommunikasjonTypeId, item["kommunikasjonTypeId"].ToString(), context, row);
                SelectOutputOption(PrefillOutputData.OffentligTypeId, item["offentligTypeId"].ToString(), context, row);

                // This runs once per row, after all of that row's values are written, and uses the
                // form model from the context.
                row.SetInitialState(context.Model);
            }

            // The count covers every entry returned, including any skipped because AddRow gave
            // null.
            Log.Debug("Trigger() slutt - Count: " + tlfPrivat.ToList().Count.ToString());
        }

        /// <summary>
        /// Designer-facing wrapper whose properties read and write the input and output field lists
        /// on PrefillIntegration through enum-bound editors.
        /// </summary>
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoPersonPersonaliaTlfPrivatMultipleInputPrefill>
        {
            #region Overrides

            [Category("Preutfylling")]
            [Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
            [Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(System.Drawing.Design.UITypeEditor))]
            public List<PrefillIntegrationInputField<PrefillInputData>> InputFields
            {
                get { return PrefillIntegration.InputFields; }
                set { PrefillIntegration.InputFields = value; }
            }

            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(System.Drawing.Design.UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }

            #endregion Overrides
        }

        /// <summary>
        /// Input slots; a filled test id overrides the real ids, and within each pair the global
        /// person id is taken before the candidate id.
        /// </summary>
        public enum PrefillInputData
        {
            GlobalPersonId,
            KandidatId,
            TestGlobalPersonId,
            TestKandidatId
        }

        /// <summary>
        /// TlfPrivat names the repeating group that rows are added to. The other slots are per-row
        /// columns filled from the camelCase property of the same name in each phone entry.
        /// </summary>
        public enum PrefillOutputData
        {
            TlfPrivat,
            Id,
            Verdi,
            Merknad,
            KommunikasjonTypeId,
            OffentligTypeId
        }

    }

}
