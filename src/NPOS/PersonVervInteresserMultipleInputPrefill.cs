/*
 * Looks up an employee's interest records and copies the fields of one chosen interest type into
 * single output fields. Trigger takes EmployeeId, or TestEmployeeId when that is set, and calls
 * GetNposVervInteresser. It walks the vervInteresser array and keeps only entries whose
 * interesseTypeId text equals the TypeVerv input. Outputs are set on the form itself rather than
 * in rows, so each match overwrites the values left by the previous one.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Core.PrefillExecution;
using eDocument.Integration.Prefill;
using eDocument.Security;
using Newtonsoft.Json.Linq;
using Garmezo.Preutfylling.NPOS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [CustomField("NPOS_VervInteresser_MultipleInput_Obj", typeof(PersonVervInteresserMultipleInputPropertyGridObject))]
    public class PersonVervInteresserMultipleInputPrefill : NposPrefill<PersonVervInteresserMultipleInputPrefill.PrefillInputData, PersonVervInteresserMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<PersonVervInteresserMultipleInputPrefill>();

        public class PersonVervInteresserMultipleInputPropertyGridObject : PropertyGridObjectBase<PersonVervInteresserMultipleInputPrefill>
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

        /// <summary>
        /// TypeVerv is not an identifier: it is compared with each entry's interesseTypeId to pick
        /// which entries are copied.
        /// </summary>
        public enum PrefillInputData
        {
            EmployeeId,
            TypeVerv,
            TestEmployeeId
        }

        public enum PrefillOutputData
        {
            Id,
            Paragraf,
            InteresseTypeId,
            InteresseTypeBeskrivelse,
            InteresseTypeNavn,
            Beskrivelse
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);
            string type = GetInputValue(PrefillInputData.TypeVerv, context);
            // A non-empty TestEmployeeId replaces EmployeeId. If both are null or empty, the
            // method returns before any lookup.
            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            JObject responseObj = await GetNposVervInteresser(context, userId);
            // A null reply or a reply without vervInteresser leaves this null, and the method
            // returns with no outputs set.
            JToken vervInteresser = responseObj?.GetValue("vervInteresser");


            if (vervInteresser == null)
                return;

            foreach (JToken vervInteresse in vervInteresser)
            {
                // The comparison is plain string equality on the token text. A null TypeVerv
                // therefore matches no entry, because the token's text is never null. Example:
                // TypeVerv "3" keeps only entries whose interesseTypeId prints as "3".
                if (type != vervInteresse["interesseTypeId"].ToString())
                    continue;

                // There is no row or break here, so with several matches the last matching entry
                // in reply order decides every output. Example: matches with id 10 then 12 leave
                // Id as "12".
                SetOutputValue(PrefillOutputData.Id, vervInteresse["id"].ToString(), context);
                SetOutputValue(PrefillOutputData.Paragraf, vervInteresse["paragraf"].ToString(), context);
                // This overload takes the context before the value, unlike the SetOutputValue
                // calls around it.
                SelectOutputOption(PrefillOutputData.InteresseTypeId, context, vervInteresse["interesseTypeId"].ToString());
                SetOutputValue(PrefillOutputData.InteresseTypeBeskrivelse, vervInteresse["interesseTypeBeskrivelse"].ToString(), context);
                SetOutputValue(PrefillOutputData.InteresseTypeNavn, vervInteresse["interesseTypeNavn"].ToString(), context);
                SetOutputValue(PrefillOutputData.Beskrivelse, vervInteresse["beskrivelse"].ToString(), context);
            }

            // The count is of all interest entries returned, whether or not their type matched.
            Log.Debug("Trigger() slutt - Count: " + vervInteresser.ToList().Count);
        }
    }
}
