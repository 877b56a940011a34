/*
 * Fetches personal data for a person identified by either a global person id or a candidate id and
 * fills single output fields from the navnYrkeHjemsted section of the response. Trigger reads four
 * inputs and picks one id, with test values taking precedence. It then works out which kind of id
 * was picked and passes both to the GetNposPersonalia call from the base class. The occupation id
 * is applied as a selected option and the remaining fields as plain values. PropertyGridObject
 * exposes the field mappings in the designer, and the enums list the input and output slots.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using System.Threading.Tasks;
using Common.Logging;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [CustomField("NPOS_Personalia_MultipleInput_Obj", typeof(GarmezoPersonPersonaliaMultipleInputPrefill.PropertyGridObject))]
    public class GarmezoPersonPersonaliaMultipleInputPrefill : NposPrefill<GarmezoPersonPersonaliaMultipleInputPrefill.PrefillInputData, GarmezoPersonPersonaliaMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPersonaliaMultipleInputPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            //Henter ut InputData: 
            string globalPersonId = GetInputValue(PrefillInputData.GlobalPersonId, context);
            string kandidatId = GetInputValue(PrefillInputData.KandidatId, context);

            string testGlobalPersonId = GetInputValue(PrefillInputData.TestGlobalPersonId, context);
            string testKandidatId = GetInputValue(PrefillInputData.TestKandidatId, context);

            // All four raw inputs are logged before any choice is made, which shows exactly what
            // the form sent.
            Log.Debug("InputData: GlobalPersonID= " + globalPersonId);
            Log.Debug("InputData: KandidatId= " + kandidatId);

            Log.Debug("InputData: TestGlobalPersonId= " + testGlobalPersonId);
            Log.Debug("InputData: TestKandidatId= " + testKandidatId);

            // Sjekk om både globalPersonId og kandidatId er null, og dermed ikke kan hente Personalia-data. 
            if (string.IsNullOrEmpty(globalPersonId) && string.IsNullOrEmpty(kandidatId) && string.IsNullOrEmpty(testGlobalPersonId) && string.IsNullOrEmpty(testKandidatId))
            {
                Log.Debug("NPOS_Personalia_MultipleInput_Obj - GlobalPersonId/testGlobalPersonId og KandidatId/testKandidatId er null, man må sende globalpersonid eller kandidatid");
                return;
            }

            // The global person id is preferred over the candidate id, and the next line applies
            // the same order to the test pair.
            string userId = !string.IsNullOrEmpty(globalPersonId) ? globalPersonId : (!string.IsNullOrEmpty(kandidatId) ? kandidatId : string.Empty);
            string testUserId = !string.IsNullOrEmpty(testGlobalPersonId) ? testGlobalPersonId : (!string.IsNullOrEmpty(testKandidatId) ? testKandidatId : string.Empty);

            // Dette relevant for test, og hardkodes evt i policyregler-parametre i dev
            if (!string.IsNullOrEmpty(testUserId))
            {
                // Example: with globalPersonId G1 and testKandidatId K1, userId becomes K1,
                // because any test id replaces the real one.
                userId = testUserId;
            }

            // Sjekk om både globalPersonId og kandidatId er null, og dermed ikke kan hente Personalia-data. 
            if (string.IsNullOrEmpty(userId))
            {
                Log.Debug("NPOS_Personalia_MultipleInput_Obj - GlobalPersonId eller KandidatId er null, GlobalPersonId= " + globalPersonId + " KandidatId= " + kandidatId);
                return;
            }

            // Settes til enten GlobalPersonId eller KandidatId
            string innloggetBrukerIdType = !string.IsNullOrEmpty(testGlobalPersonId) ? "GlobalPersonId" : !string.IsNullOrEmpty(testKandidatId) ? "KandidatId" : (!string.IsNullOrEmpty(globalPersonId) ? "GlobalPersonId" : "KandidatId"); 

            // Henter respons fra NPOS-client
            var responseObj = await GetNposPersonalia(context, userId, innloggetBrukerIdType);
            // A null response or a missing navnYrkeHjemsted section ends the trigger with no
            // outputs set.
            var navnYrkeHjemsted = responseObj?.GetValue("navnYrkeHjemsted");

            if (navnYrkeHjemsted == null) return;
            SetOutputValue(PrefillOutputData.FulltFornavn, navnYrkeHjemsted["fulltFornavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.Fornavn, navnYrkeHjemsted["fornavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.Etternavn, navnYrkeHjemsted["etternavn"].ToString(), context);
            // Only the text before the first space is kept, which drops a trailing time part from
            // the birth date.
            SetOutputValue(PrefillOutputData.Foedselsdato, navnYrkeHjemsted["foedselsdato"].ToString().Split(' ')[0], context);
            SetOutputValue(PrefillOutputData.Hjemkommunenavn, navnYrkeHjemsted["hjemkommunenavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.Hjemkommunenummer, navnYrkeHjemsted["hjemkommunenummer"].ToString(), context);

            // YrkesId is passed as the single option to select, through the overload that takes an
            // array of values, instead of being written as text.
            SelectOutputOption(PrefillOutputData.YrkesId, context, new [] { navnYrkeHjemsted["yrkesId"].ToString() });

            SetOutputValue(PrefillOutputData.Stilling, navnYrkeHjemsted["stilling"].ToString(), context);
            SetOutputValue(PrefillOutputData.Skriftspraak, navnYrkeHjemsted["skriftspraak"].ToString(), context);
            Log.Debug("Trigger() slutt");
        }

        /// <summary>
        /// Designer-facing wrapper whose properties read and write the input and output field lists
        /// on PrefillIntegration through enum-bound editors.
        /// </summary>
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoPersonPersonaliaMultipleInputPrefill>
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
        /// When filled, the test variants override the real ids, and within each pair the global
        /// person id wins over the candidate id.
        /// </summary>
        public enum PrefillInputData
        {
            GlobalPersonId,
            KandidatId,
            TestGlobalPersonId,
            TestKandidatId
        }

        /// <summary>
        /// Each slot is filled from the camelCase property of the same name in navnYrkeHjemsted.
        /// </summary>
        public enum PrefillOutputData
        {
            FulltFornavn,
            Fornavn,
            Etternavn,
            Foedselsdato,
            Hjemkommunenavn,
            Hjemkommunenummer,
            YrkesId,
            Stilling,
            Skriftspraak
        }

    }

}
