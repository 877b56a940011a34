/*
 * After a save, sends a "Påbegynt" status for new instances of the configured forms. The form id
 * must appear in a comma-separated setting; the KandidatId and GlobalPersonId field values, or
 * empty strings when a field is missing, are passed with the SharePoint URL and token settings to
 * SendTilSharepoint.PostStatusData.
 */
using eDocument.Controls;
using eDocument.Core.Hooks;
using System;
using System.Linq;
using Garmezo.Preutfylling.Properties;

namespace Garmezo.Preutfylling
{
    public class SendStatusTilSharepoint : SaveInstanceHook
    {
        public override void PostSave(Context context)
        {
            // Saves of existing instances send nothing, so the status is posted once, when the
            // instance is first created.
            if (!context.IsNewInstance) return;

            var doc = context.Document;
            var coreModel = context.Model;

            var formIds = Settings.Default.FormIdForNewInstanceHook;
            var sharepointUrl = Settings.Default.SharepointUrl;
            var auth_url = Settings.Default.TokenUrl;
            var auth_clientid = Settings.Default.TokenClientId;
            var auth_client_secret = Settings.Default.TokenClientSecret;

            // Ids are compared exactly after splitting and are not trimmed, so a setting of "a, b"
            // does not match form id "b".
            if (!formIds.Split(',').Contains(coreModel.FormId)) return;

            var kandidatIdField = doc.GetField<InputField>((field) => field.Name == "KandidatId");
            string kandidatId = string.Empty;
            if (kandidatIdField != null)
            {
                kandidatId = kandidatIdField.GetStringValue(coreModel, null);
            }

            var globalPersonIdField = doc.GetField<InputField>((field) => field.Name == "GlobalPersonId");
            string gpn = string.Empty;
            if (globalPersonIdField != null)
            {
                gpn = globalPersonIdField.GetStringValue(coreModel, null);
            }

            SendTilSharepoint.PostStatusData( sharepointUrl, coreModel.FormId, kandidatId, gpn, "Påbegynt", auth_url, auth_clientid, auth_client_secret);

        }

    }
}
