using System;
using System.Collections.Generic;
using System.ComponentModel;
using eDocument.Controls;
using Common.Logging;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using eDocument.Integration.Prefill;

namespace Garmezo.Preutfylling.NPOS.Biografi
{
    /// <summary>
    /// Fills single-value family background fields from the NPOS biography of one employee.
    /// </summary>
    [Serializable]
    [CustomField("NPOS_Biografi_Familiebakgrunn_MultipleInput_Obj", typeof(GarmezoBiografiFamiliebakgrunnMultipleInputPrefill.PropertyGridObject))]
    public class GarmezoBiografiFamiliebakgrunnMultipleInputPrefill : NposPrefill<GarmezoBiografiFamiliebakgrunnMultipleInputPrefill.PrefillInputData, GarmezoBiografiFamiliebakgrunnMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiFamiliebakgrunnMultipleInputPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            //Henter ut InputData: 
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            // A non-empty test id replaces the real one, so a test value set in the form always
            // wins.
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);

            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            // Sjekk om employeeId er null - og dermed ikke kan hente Biografi-data. 
            if (string.IsNullOrEmpty(userId))
            {
                // Without any id, no lookup is made and no output is touched.
                return;
            }

            // Henter respons fra NPOS-client
            var responseObj = await GetNposBiografi(context, userId);
            // A null response, or one without a familiebakgrunn entry, ends here with every output
            // left as it was.
            var familiebakgrunn = responseObj?.GetValue("familiebakgrunn");

            if (familiebakgrunn == null)
            {
                return;
            }

            // Every key below must exist. A missing one makes the indexer return null and ToString
            // throw, with the fields before it already set.
            SetOutputValue(PrefillOutputData.FarsFornavn, familiebakgrunn["farsFornavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.FarsEtternavn, familiebakgrunn["farsEtternavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.FarFoedtAar, familiebakgrunn["farFoedtAar"].ToString(), context);
            SetOutputValue(PrefillOutputData.FarDoedAar, familiebakgrunn["farDoedAar"].ToString(), context);
            SetOutputValue(PrefillOutputData.MorsFornavn, familiebakgrunn["morsFornavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.MorsEtternavn, familiebakgrunn["morsEtternavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.MorFoedtAar, familiebakgrunn["morFoedtAar"].ToString(), context);
            SetOutputValue(PrefillOutputData.MorDoedAar, familiebakgrunn["morDoedAar"].ToString(), context);
            SetOutputValue(PrefillOutputData.FarsStilling, familiebakgrunn["farsStilling"].ToString(), context);
            SetOutputValue(PrefillOutputData.MorsStilling, familiebakgrunn["morsStilling"].ToString(), context);
            SetOutputValue(PrefillOutputData.FarsOppvekstStilling, familiebakgrunn["farsOppvekstStilling"].ToString(), context);
            SetOutputValue(PrefillOutputData.FarsOppvekstStillingtypeId, familiebakgrunn["farsOppvekstStillingtypeId"].ToString(), context);
            SetOutputValue(PrefillOutputData.MorsOppvekstStilling, familiebakgrunn["morsOppvekstStilling"].ToString(), context);
            SetOutputValue(PrefillOutputData.MorsOppvekstStillingtypeId, familiebakgrunn["morsOppvekstStillingtypeId"].ToString(), context);

            Log.Debug("Trigger() slutt");
        }

        /// <summary>
        /// Getters and setters pass straight through to PrefillIntegration, so the designer edits
        /// the integration's own lists.
        /// </summary>
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiFamiliebakgrunnMultipleInputPrefill>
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

        public enum PrefillInputData
        {
            EmployeeId,
            TestEmployeeId
        }

        /// <summary>
        /// Each member is filled from the familiebakgrunn key of the same name with a lowercase
        /// first letter. A new member needs its own SetOutputValue line in Trigger.
        /// </summary>
        public enum PrefillOutputData
        {
            FarsFornavn,
            FarsEtternavn,
            FarFoedtAar,
            FarDoedAar,
            MorsFornavn,
            MorsEtternavn,
            MorFoedtAar,
            MorDoedAar,
            FarsStilling,
            MorsStilling,
            FarsOppvekstStilling,
            FarsOppvekstStillingtypeId,
            MorsOppvekstStilling,
            MorsOppvekstStillingtypeId
        }

    }

}
