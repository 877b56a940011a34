/*
 * Fills a repeating list of address rows from a personal-data lookup. Trigger reads four optional
 * identifiers from the form and picks one of them, with a test identifier winning over the regular
 * one. It passes that id and a matching identifier-type name to GetNposPersonalia. From the JSON
 * reply it walks adresseKontaktinfo.adresser, adding one row per address under the Adresse output.
 * It fills that row's text and option fields, then calls SetInitialState on the row.
 * PropertyGridObject reads and writes the lists held by PrefillIntegration, so designer edits land
 * directly in the integration's own mappings.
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
    [CustomField("NPOS_PersonaliaAdresser_MultipleInput_List", typeof(PropertyGridObject))]
    public class GarmezoPersonPersonaliaAdresserMultipleInputPrefill : NposPrefill<GarmezoPersonPersonaliaAdresserMultipleInputPrefill.PrefillInputData, GarmezoPersonPersonaliaAdresserMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPersonaliaAdresserMultipleInputPrefill>();

        public class PropertyGridObject : PropertyGridObjectBase<GarmezoPersonPersonaliaAdresserMultipleInputPrefill>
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
        /// Each input may be empty on its own, but Trigger needs at least one of the four to be
        /// non-empty.
        /// </summary>
        public enum PrefillInputData
        {
            GlobalPersonId,
            KandidatId,
            TestGlobalPersonId,
            TestKandidatId
        }

        /// <summary>
        /// Adresse is the repeating output that AddRow adds rows to, and every other member names a
        /// field inside one such row. AdresseTypeId and OffentligTypeId are filled by option
        /// selection, not as plain text.
        /// </summary>
        public enum PrefillOutputData
        {
            Adresse,
            Id,
            Gateadresse,
            Postnummer,
            Poststed,
            Merknad,
            ErUtenlandsadresse,
            DatoFra,
            DatoTil,
            AdresseTypeId,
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

            // Stops with only a debug log when all four identifiers are null or empty, so the
            // lookup is never called without an id.
            if (string.IsNullOrEmpty(globalPersonId) && string.IsNullOrEmpty(kandidatId) && string.IsNullOrEmpty(testGlobalPersonId) && string.IsNullOrEmpty(testKandidatId))
            {
                Log.Debug("NPOS_PersonaliaAdresser_MultipleInput_List - GlobalPersonId/testGlobalPersonId og KandidatId/testKandidatId er null, man må sende globalpersonid eller kandidatid");
                return;
            }

            // GlobalPersonId is preferred over KandidatId, the test pair is resolved the same way,
            // and a non-empty test id then replaces the regular one. Example: GlobalPersonId "G",
            // KandidatId "K" and TestKandidatId "T" give userId "G" and testUserId "T", so "T" is
            // sent.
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
                Log.Debug("NPOS_PersonaliaAdresser_MultipleInput_List - GlobalPersonId eller KandidatId er null, GlobalPersonId= " + globalPersonId + " KandidatId= " + kandidatId);
                return;
            }

            // The type name has to describe whichever id ended up in userId, so it follows the
            // same precedence order. In the example above it resolves to "KandidatId", which
            // matches "T".
            string innloggetBrukerIdType = !string.IsNullOrEmpty(testGlobalPersonId) ? "GlobalPersonId" : !string.IsNullOrEmpty(testKandidatId) ? "KandidatId" : 
                                           !string.IsNullOrEmpty(globalPersonId) ? "GlobalPersonId" : "KandidatId";

            JObject responseObj = await GetNposPersonalia(context, userId, innloggetBrukerIdType);
            // The null-conditional steps and the as cast turn a missing reply, a missing
            // adresseKontaktinfo or a non-object value into a null adresser, and the method then
            // returns without adding rows.
            JObject adresseKontaktinfo = responseObj?.GetValue("adresseKontaktinfo") as JObject;
            JToken adresser = adresseKontaktinfo?.GetValue("adresser");

            if (adresser == null) return;

            foreach (JToken adresse in adresser)
            {
                // One row is added per address, in reply order. When AddRow yields null, that
                // address is skipped and none of its fields are written.
                IRowInstance row = AddRow(PrefillOutputData.Adresse, context);

                if (row == null)
                    continue;

                Log.Debug("Setter adresse: " + adresse["gateadresse"]?.ToString());

                SetOutputValue(PrefillOutputData.Id, adresse["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Gateadresse, adresse["gateadresse"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Postnummer, adresse["postnummer"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Poststed, adresse["poststed"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Merknad, adresse["merknad"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.ErUtenlandsadresse, adresse["erUtenlandsadresse"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.DatoFra, adresse["datoFra"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.DatoTil, adresse["datoTil"].ToString(), context, row);
                SelectOutputOption(PrefillOutputData.AdresseTypeId, adresse["adresseTypeId"].ToString(), context, row);
                SelectOutputOption(PrefillOutputData.OffentligTypeId, adresse["offentligTypeId"].ToString(), context, row);

                // This is called only after every field of the row has been set.
                row.SetInitialState(context.Model);
            }

            // The count covers every address in the reply, including any that were skipped because
            // no row could be added.
            Log.Debug("Trigger() slutt - Count: " + adresser.ToList().Count);
        }
    }
}
