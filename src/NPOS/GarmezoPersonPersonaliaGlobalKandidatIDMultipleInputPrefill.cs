/*
 * Derives the signed-in user's KandidatId or GlobalPersonId from the user context and writes it to
 * an output field, taking no form input. Trigger returns early for an authenticated Windows logon
 * whose identity provider is "AD", and also when there is no user or no IdHashed. Otherwise it
 * splits IdHashed on '|' and sets at most one output, preferring GlobalPersonId. The output names
 * match the identifier inputs of the NPOS list prefills.
 */
using Common.Logging;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using eDocument.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading.Tasks;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [CustomField("NPOS_Personalia_GlobalKandidatID_MultipleInput_Obj", typeof(GarmezoPersonPersonaliaGlobalKandidatIDPropertyGridObject))]
    public class GarmezoPersonPersonaliaGlobalKandidatIDMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoPersonPersonaliaGlobalKandidatIDMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPersonaliaGlobalKandidatIDMultipleInputPrefill>();

        public class GarmezoPersonPersonaliaGlobalKandidatIDPropertyGridObject : PropertyGridObjectBase<GarmezoPersonPersonaliaGlobalKandidatIDMultipleInputPrefill>
        {
            [Category("Garmezo")]
            [Description("Felter som skal preutfylles.")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                get => PrefillIntegration.OutputFields;
                set => PrefillIntegration.OutputFields = value;
            }
        }

        public enum PrefillOutputData
        {
            GlobalPersonId,
            KandidatId
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            Log.Debug("Trigger() for GarmezoPersonPersonaliaGlobalKandidatID start");

            // The identity check only runs when the execution context is the concrete
            // ExecutionContext type. For any other context type, the check is skipped and
            // processing continues.
            if (context.ExecutionContext is eDocument.Core.PrefillExecution.ExecutionContext localExecutionContext)
            {
                // All three conditions must hold to stop early, which means AD users get neither
                // output set.
                if (localExecutionContext.HttpRequest.LogonUserIdentity != null &&
                    localExecutionContext.HttpRequest.LogonUserIdentity.IsAuthenticated &&
                    localExecutionContext.User.IdentityProvider == "AD")
                {
                    Log.Debug("Trigger() for GarmezoPersonPersonaliaGlobalKandidatID - Bruker er fra Løveporten");
                    return;
                }
            }

            if (context.User == null || string.IsNullOrWhiteSpace(context.User.IdHashed))
                return;

            Log.Debug("context.User.IdHashed '" + context.User.IdHashed + "'");

            // IdHashed is read as kandidat id first and global person id second. Example: "K1|G1"
            // gives kandidatId "K1" and globalPersonId "G1", while "K1" alone leaves
            // globalPersonId empty.
            var parts = context.User.IdHashed.Split('|');
            Log.Debug("Antall ID mottatt - length på IDArrayList er: " + parts.Length.ToString());

            string kandidatId = parts.Length >= 1 ? parts[0] : string.Empty;
            string globalPersonId = parts.Length >= 2 ? parts[1] : string.Empty;

            // Only one output is ever written: GlobalPersonId when it is non-blank, otherwise
            // KandidatId, even if that is empty.
            var useGlobalPersonId = !string.IsNullOrWhiteSpace(globalPersonId);
            if (useGlobalPersonId)
                SetOutputValue(PrefillOutputData.GlobalPersonId, globalPersonId, context);
            else
                SetOutputValue(PrefillOutputData.KandidatId, kandidatId, context);

            Log.Debug("KadidateID= " + kandidatId);
            Log.Debug("GlobalPersonID= " + globalPersonId);
            Log.Debug("Trigger() for GarmezoPersonPersonaliaGlobalKandidatID slutt");
        }
    }
}
