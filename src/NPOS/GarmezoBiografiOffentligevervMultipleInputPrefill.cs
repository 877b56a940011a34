/*
 * Fills a repeating form list from the "offentligeVerv" array in the GetNposBiografi response.
 * Trigger takes the person id from TestEmployeeId when that is non-empty and otherwise from
 * EmployeeId. It returns early when there is no id or no array. For each element it adds a row,
 * writes ten JSON properties into its columns, and calls SetInitialState. The nested
 * PropertyGridObject exposes the input and output mappings for the designer.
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
	/// CustomField binds this list's identifier string to the nested PropertyGridObject type.
	/// </summary>
	[Serializable]
	[CustomField("NPOS_BiografiOffentligeverv_MultipleInput_List", typeof(PropertyGridObject))]
	public class GarmezoBiografiOffentligevervMultipleInputPrefill : NposPrefill<GarmezoBiografiOffentligevervMultipleInputPrefill.PrefillInputData, GarmezoBiografiOffentligevervMultipleInputPrefill.PrefillOutputData>
	{
		/// <summary>
		/// A non-empty TestEmployeeId takes precedence over EmployeeId.
		/// </summary>
		public enum PrefillInputData
		{
			EmployeeId,
			TestEmployeeId
		}

		/// <summary>
		/// OffentligeVerv is the list passed to AddRow, and the ten other members are row columns.
		/// This is one more column than the other biography lists, because Sted, Hovedyrke and
		/// OffentligutvalgInstitusjon are included.
		/// </summary>
		public enum PrefillOutputData
		{
			OffentligeVerv,
			Id,
			Sted,
			DatoFra,
			DatoTil,
			Tilleggsopplysninger,
			Sortering,
			OffentligvervnivaaId,
			OffentligvervtypeId,
			Hovedyrke,
			OffentligutvalgInstitusjon
		}

		/// <summary>
		/// Adds no rows when the id is empty, the response is null, or the "offentligeVerv"
		/// property is missing.
		/// </summary>
		public override async Task Trigger(PrefillIntegrationContext context)
		{
			var userId = GetInputValue(PrefillInputData.EmployeeId, context);

			var testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);
			// Example: EmployeeId "100" and TestEmployeeId "200" lead to a lookup of "200". An
			// empty TestEmployeeId keeps "100".
			if (!string.IsNullOrEmpty(testUserId))
			{
				userId = testUserId;
			}

			// Without an id, nothing is fetched.
			if (string.IsNullOrEmpty(userId))
			{
				return;
			}

			var responseObj  = await GetNposBiografi(context, userId);
			// The null-conditional makes a null response and a missing property end at the same
			// return.
			var offentligeVerv = responseObj?.GetValue("offentligeVerv");

			if (offentligeVerv == null) return;

			foreach (var item in offentligeVerv)
      {
				var row = AddRow(PrefillOutputData.OffentligeVerv, context);
				// A null row skips this element, though the final count still includes it.
				if (row == null)
				{
					continue;
				}

				Log.Debug("Setter offentligeVerv Fra år: " + item["fraAar"]?.ToString());

        // Each key is read without a null check, so every element must contain all ten properties.
        SetOutputValue(PrefillOutputData.Id, item["id"].ToString(), context, row);
        SetOutputValue(PrefillOutputData.DatoFra, item["fraAar"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.DatoTil, item["tilAar"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Sted, item["sted"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Tilleggsopplysninger, item["tilleggsopplysninger"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Sortering, item["sortering"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.OffentligvervnivaaId, item["offentligvervnivaaId"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.OffentligvervtypeId, item["offentligvervtypeId"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.OffentligutvalgInstitusjon, item["offentligutvalgInstitusjon"].ToString(), context, row);
				// Hovedyrke is written last here, but it fills its own column, so the write order
				// does not affect the row's contents.
				SetOutputValue(PrefillOutputData.Hovedyrke, item["hovedyrke"].ToString(), context, row);


				// Called only once all ten columns hold their values.
				row.SetInitialState(context.Model);
      }
      // Unlike the other lists' logs, this message omits the list name. It counts array elements,
      // so two elements with one skipped still log 2.
      Log.Debug("Trigger() slutt - Count: " + offentligeVerv.ToList().Count().ToString());

    }

    /// <summary>
    /// A single static logger is shared by every instance.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiOffentligevervMultipleInputPrefill>();

    /// <summary>
    /// The properties pass straight through to PrefillIntegration, so the grid reads and replaces
    /// the integration's own lists.
    /// </summary>
    public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiOffentligevervMultipleInputPrefill>
		{
			[Category("Preutfylling"), Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet)."), Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
			public List<PrefillIntegrationInputField<PrefillInputData>> InputFields { get => PrefillIntegration.InputFields; set => PrefillIntegration.InputFields = value; }

			[Category("Preutfylling"), Description("Angir hvilke felter som skal preutfylles og med hvilke data"), Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
			public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields { get => PrefillIntegration.OutputFields; set => PrefillIntegration.OutputFields = value; }
		}
	}
}
