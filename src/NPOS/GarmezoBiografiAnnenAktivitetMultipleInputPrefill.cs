/*
 * Fills a repeating form list with the person's "annenAktivitet" entries from the NPOS Biografi
 * response. Trigger takes the user id from the EmployeeId input, or from TestEmployeeId when that
 * one is non-empty. It fetches the biografi JSON through the base class's GetNposBiografi. It then
 * adds one output row per array element and copies seven fields into each row. PropertyGridObject
 * lets the form designer edit the input and output field mappings by reading and writing straight
 * through to the integration's own lists.
 */
using eDocument.Controls;
using eDocument.Integration.Prefill;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing.Design;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using eDocument.Base;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [CustomField("NPOS_BiografiAnnenAktivitet_MultipleInput_List", typeof(PropertyGridObject))]
    public class GarmezoBiografiAnnenAktivitetMultipleInputPrefill : NposPrefill<GarmezoBiografiAnnenAktivitetMultipleInputPrefill.PrefillInputData, GarmezoBiografiAnnenAktivitetMultipleInputPrefill.PrefillOutputData>
	{
		private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiAnnenAktivitetMultipleInputPrefill>();

		/// <summary>
		/// Runs when an input field triggers prefill; it returns without adding rows when there is
		/// no id, no response or no "annenAktivitet" key.
		/// </summary>
		public override async Task Trigger(PrefillIntegrationContext context)
		{
            var userId = GetInputValue(PrefillInputData.EmployeeId, context);
            var testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);
            // A non-empty test id wins over the real one, so EmployeeId "A" with TestEmployeeId
            // "B" fetches B's biografi.
            if (!string.IsNullOrEmpty(testUserId)) 
            {
                userId = testUserId;
            }
            // With neither id set, no request is made and the list is left untouched.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }
            var responseObj = await GetNposBiografi(context, userId);
            // The null-conditional covers a null response, and GetValue yields null for a missing
            // key, so both cases end here.
            var annenAktivitet = responseObj?.GetValue("annenAktivitet");
            if (annenAktivitet == null) return;

            foreach (var item in annenAktivitet)
            {
                var row = AddRow(PrefillOutputData.AnnenAktivitet, context);
                // A null row from AddRow skips that element, so the row count can fall short of
                // the array length.
                if (row == null) continue;
                Log.Debug("Setter annenAktivitet list, Aktivitet ...: " + item["aktivitet"]);
                // Each element must carry every key read below; a missing key makes the indexer
                // return null, and ToString then throws and ends Trigger.
                SetOutputValue(PrefillOutputData.Id, item["id"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.FraAar, item["fraAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.TilAar, item["tilAar"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Aktivitet, item["aktivitet"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Tilleggsopplysninger, item["tilleggsopplysninger"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Merknad, item["merknad"].ToString(), context, row);
                SetOutputValue(PrefillOutputData.Sortering, item["sortering"].ToString(), context, row);
                // Called once per row, after all seven values are set, with the context's model.
                row.SetInitialState(context.Model);
            }
            // ToList walks the array a second time only to log how many elements it had.
            Log.Debug("Trigger() slutt - AnnenAktivitet - Count: " +  annenAktivitet.ToList().Count.ToString());
            return;
		}

		/// <summary>
		/// EmployeeId is the lookup field; TestEmployeeId is an optional override checked first in
		/// Trigger.
		/// </summary>
		public enum PrefillInputData
		{
			EmployeeId,
            TestEmployeeId
		}
		
		/// <summary>
		/// AnnenAktivitet names the repeating list that AddRow targets; the other members are the
		/// columns set in each row.
		/// </summary>
		public enum PrefillOutputData
		{
            AnnenAktivitet,
            Id,
            FraAar,
            TilAar,
            Aktivitet,
            Tilleggsopplysninger,
            Merknad,
            Sortering
		}
		
		/// <summary>
		/// Both properties forward get and set to the integration, so designer edits change the
		/// integration's mappings directly.
		/// </summary>
		public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiAnnenAktivitetMultipleInputPrefill>
		{
			[Category("Preutfylling")]
			[Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet).")]
			[Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
			public List<PrefillIntegrationInputField<PrefillInputData>> InputFields
			{
				get { return this.PrefillIntegration.InputFields; }
				set { this.PrefillIntegration.InputFields = value; }
			}
			
			[Category("Preutfylling")]
			[Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
			[Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
			public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
			{
				get { return this.PrefillIntegration.OutputFields; }
				set { this.PrefillIntegration.OutputFields = value; }
			}
		}
	}
}
