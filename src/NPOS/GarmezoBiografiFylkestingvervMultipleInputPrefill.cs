/*
 * Fills a repeating form list with the entries of the "fylkestingverv" array returned by
 * GetNposBiografi. Trigger resolves the person id, using TestEmployeeId when it is non-empty and
 * EmployeeId otherwise. It then adds a row for each array element and writes nine JSON properties
 * into that row's columns before calling SetInitialState. The nested PropertyGridObject exposes
 * the input and output field mappings to the designer.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Threading.Tasks;

using Common.Logging;

using Newtonsoft.Json.Linq;

using eDocument.Controls;
using eDocument.Integration.Prefill;
using System.Linq;

namespace Garmezo.Preutfylling.NPOS
{
	/// <summary>
	/// CustomField links this list's identifier string to the nested PropertyGridObject type.
	/// </summary>
	[Serializable]
	[CustomField("NPOS_BiografiFylkestingverv_MultipleInput_List", typeof(PropertyGridObject))]
	public class GarmezoBiografiFylkestingvervMultipleInputPrefill : NposPrefill<GarmezoBiografiFylkestingvervMultipleInputPrefill.PrefillInputData, GarmezoBiografiFylkestingvervMultipleInputPrefill.PrefillOutputData>
	{
		/// <summary>
		/// TestEmployeeId overrides EmployeeId whenever it holds a value.
		/// </summary>
		public enum PrefillInputData
		{
			EmployeeId,
			TestEmployeeId
		}

		/// <summary>
		/// Fylkestingverv is the list passed to AddRow, and the remaining members are per-row
		/// columns. DatoFra and DatoTil receive the fraAar and tilAar values, and the four Id
		/// columns take the matching camel-case JSON keys.
		/// </summary>
		public enum PrefillOutputData
		{
			Fylkestingverv,
			Id,
			DatoFra,
			DatoTil,
			Tilleggsopplysninger,
			Sortering,
			FylkeRegionId,
			FylkestillingstypeId,
			FylkeInstitusjonId,
			FylkeKommunePeriodeId
		}

		/// <summary>
		/// Ends early, adding nothing, when no id is available or the response has no
		/// "fylkestingverv" property.
		/// </summary>
		public override async Task Trigger(PrefillIntegrationContext context)
		{
			var userId = GetInputValue(PrefillInputData.EmployeeId, context);

			var testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);
			// Example: EmployeeId "10" with TestEmployeeId "" keeps "10", while TestEmployeeId
			// "20" switches the lookup to "20".
			if (!string.IsNullOrEmpty(testUserId))
			{
				userId = testUserId;
			}

			// An empty or null id after the override means no lookup is made.
			if (string.IsNullOrEmpty(userId))
			{
				return;
			}

			var responseObj  = await GetNposBiografi(context, userId);
			// The null-conditional lets a null response fall through to the same return as a
			// missing array.
			var fylkestingverv = responseObj?.GetValue("fylkestingverv");

			if (fylkestingverv == null) return;

      foreach (var item in fylkestingverv)
      {
				var row = AddRow(PrefillOutputData.Fylkestingverv, context);
				// A null row skips only this element, and the loop continues with the next one.
				if (row == null)
				{
					continue;
				}

				// This log line uses a null-conditional, but the reads below do not. A missing key
				// there fails at ToString instead of being skipped.
				Log.Debug("Setter Fylkestingverv List, fra år ...: " + item["fraAar"]?.ToString());

        SetOutputValue(PrefillOutputData.Id, item["id"].ToString(), context, row);
        SetOutputValue(PrefillOutputData.DatoFra, item["fraAar"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.DatoTil, item["tilAar"].ToString(), context, row);
        SetOutputValue(PrefillOutputData.Tilleggsopplysninger, item["tilleggsopplysninger"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Sortering, item["sortering"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.FylkeRegionId, item["fylkeRegionId"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.FylkestillingstypeId, item["fylkestillingstypeId"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.FylkeInstitusjonId, item["fylkeInstitusjonId"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.FylkeKommunePeriodeId, item["fylkeKommunePeriodeId"].ToString(), context, row);
				// Called once per row, after all nine columns have been written.
				row.SetInitialState(context.Model);
      }
      // Reports the number of array elements, which can exceed the number of rows actually added
      // when AddRow returned null.
      Log.Debug("Trigger() slutt - fylkestingverv - Count: " + fylkestingverv.ToList().Count().ToString());

    }

    /// <summary>
    /// One static logger serves every instance of this class.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiFylkestingvervMultipleInputPrefill>();

    /// <summary>
    /// The getters and setters pass straight through to PrefillIntegration, so the grid edits the
    /// integration's own lists.
    /// </summary>
    public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiFylkestingvervMultipleInputPrefill>
		{
			[Category("Preutfylling"), Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet)."), Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
			public List<PrefillIntegrationInputField<PrefillInputData>> InputFields { get => PrefillIntegration.InputFields; set => PrefillIntegration.InputFields = value; }

			[Category("Preutfylling"), Description("Angir hvilke felter som skal preutfylles og med hvilke data"), Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
			public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields { get => PrefillIntegration.OutputFields; set => PrefillIntegration.OutputFields = value; }
		}
	}
}
