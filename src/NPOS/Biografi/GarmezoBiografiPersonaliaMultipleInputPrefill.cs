/*
 * Looks up biographical personal data for one employee through the lookup inherited from
 * NposPrefill and copies the personalia section into single output fields. Trigger reads the
 * employee id and lets a non-empty test id replace it. It stops without touching any output when
 * no id remains or the response has no personalia. The nested PropertyGridObject exposes the input
 * and output field mappings to the form designer, and the two enums name the configurable slots.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Common.Logging;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Garmezo.Preutfylling.NPOS.Biografi
{
    [Serializable]
    [CustomField("NPOS_Biografi_Personalia_MultipleInput_Obj", typeof(GarmezoBiografiPersonaliaMultipleInputPrefill.PropertyGridObject))]
    public class GarmezoBiografiPersonaliaMultipleInputPrefill : NposPrefill<GarmezoBiografiPersonaliaMultipleInputPrefill.PrefillInputData, GarmezoBiografiPersonaliaMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiPersonaliaMultipleInputPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            //Henter ut InputData: 
            string userId = GetInputValue(PrefillInputData.EmployeeId, context);
            // A non-empty test id always wins over the real employee id, so a configured test
            // value points every lookup at that one person.
            string testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);

            if (!string.IsNullOrEmpty(testUserId))
            {
                userId = testUserId;
            }

            // Sjekk om employeeId er null - og dermed ikke kan hente Biografi-data. 
            if (string.IsNullOrEmpty(userId))
            {
                // With no id there is no lookup, and all outputs keep their current values.
                return;
            }

            // Henter respons fra NPOS-client
            var responseObj = await GetNposBiografi(context, userId);
            // The null-conditional covers a null response, and a response without a personalia
            // property is handled the same way: the trigger ends with no outputs set.
            var personalia = responseObj?.GetValue("personalia");

            if (personalia == null)
            {
                return;
            }

            SetOutputValue(PrefillOutputData.Etternavn, personalia["etternavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.Fornavn, personalia["fornavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.FulltFornavn, personalia["fulltFornavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.FoedekommuneId, personalia["foedekommuneId"].ToString(), context);
            SetOutputValue(PrefillOutputData.Kommunenummer, personalia["kommunenummer"].ToString(), context);
            SetOutputValue(PrefillOutputData.Kommunenavn, personalia["kommunenavn"].ToString(), context);
            SetOutputValue(PrefillOutputData.FoedestedUtlandet, personalia["foedestedUtlandet"].ToString(), context);
            // Only the text before the first space is kept, so a date followed by a space and a
            // time keeps just the date part, while a value with no space passes through whole.
            SetOutputValue(PrefillOutputData.DatoFoedt, personalia["datoFoedt"].ToString().Split(' ')[0], context);
            SetOutputValue(PrefillOutputData.DatoDoed, personalia["datoDoed"].ToString().Split(' ')[0], context);

            Log.Debug("Trigger() slutt");
        }

        /// <summary>
        /// Designer-facing wrapper whose two properties read and write the field lists held on
        /// PrefillIntegration, each shown with an editor bound to the matching enum.
        /// </summary>
        public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiPersonaliaMultipleInputPrefill>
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
        /// Input slots; TestEmployeeId takes over from EmployeeId whenever it is filled.
        /// </summary>
        public enum PrefillInputData
        {
            EmployeeId,
            TestEmployeeId
        }

        /// <summary>
        /// Each output slot is filled from the personalia property with the same name in camelCase.
        /// </summary>
        public enum PrefillOutputData
        {
            Etternavn,
            Fornavn,
            FulltFornavn,
            FoedekommuneId,
            Kommunenummer,
            Kommunenavn,
            FoedestedUtlandet,
            DatoFoedt,
            DatoDoed
        }

    }

}
