/*
 * Fills a repeating form list with the entries of the "frivilligeverv" array from the
 * GetNposBiografi response. Trigger picks the person id from the two configured inputs, with a
 * non-empty TestEmployeeId taking precedence over EmployeeId. It then adds one row per array
 * element and copies nine JSON properties into that row's output fields. The nested
 * PropertyGridObject lets the designer set which form fields act as inputs and which receive each
 * output.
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
	/// The CustomField attribute pairs the list identifier string with the nested
	/// PropertyGridObject type that supplies the designer's editable properties.
	/// </summary>
	[Serializable]
	[CustomField("NPOS_BiografiFrivilligeverv_MultipleInput_List", typeof(PropertyGridObject))]
	public class GarmezoBiografiFrivilligevervMultipleInputPrefill : NposPrefill<GarmezoBiografiFrivilligevervMultipleInputPrefill.PrefillInputData, GarmezoBiografiFrivilligevervMultipleInputPrefill.PrefillOutputData>
	{
		/// <summary>
		/// EmployeeId is the normal lookup key, and TestEmployeeId replaces it whenever it holds a
		/// value.
		/// </summary>
		public enum PrefillInputData
		{
			EmployeeId,
			TestEmployeeId
		}

		/// <summary>
		/// Frivilligeverv names the list that AddRow extends, and the other members are columns of
		/// each row. DatoFra and DatoTil are filled from the fraAar and tilAar properties.
		/// </summary>
		public enum PrefillOutputData
		{
			Frivilligeverv,
			Id,
			Verv,
			Institusjon,
			DatoFra,
			DatoTil,
			Hovedyrke,
			Tilleggsopplysninger,
			Sortering,
			OrganisasjonsnivaaId
		}

		/// <summary>
		/// Returns without adding rows when no id resolves, when the response is null, or when the
		/// response lacks the array.
		/// </summary>
		public override async Task Trigger(PrefillIntegrationContext context)
		{
			var userId = GetInputValue(PrefillInputData.EmployeeId, context);

			var testUserId = GetInputValue(PrefillInputData.TestEmployeeId, context);
			// Example: EmployeeId "123" with TestEmployeeId "456" makes the lookup use "456". An
			// empty TestEmployeeId leaves "123" in place.
			if (!string.IsNullOrEmpty(testUserId))
			{
				userId = testUserId;
			}

			// With both inputs null or empty there is nothing to look up, so GetNposBiografi is
			// never called.
			if (string.IsNullOrEmpty(userId))
			{
				return;
			}

			var responseObj = await GetNposBiografi(context, userId);
			// The null-conditional turns a null response into a null token, so a null response and
			// a missing property both end at the return below.
			var frivilligeverv = responseObj?.GetValue("frivilligeverv");

			if (frivilligeverv == null) return;

      foreach (var item in frivilligeverv)
      {
				var row = AddRow(PrefillOutputData.Frivilligeverv, context);
				// An element that gets no row is skipped, but it is still counted by the final log
				// line.
				if (row == null)
				{
					continue;
				}

				Log.Debug("Setter frivilligeverv list, stilling ...: " + item["verv"]?.ToString());

        // Each property is read with ToString and no null check, so every element must carry all
        // nine keys for its row to be filled.
        SetOutputValue(PrefillOutputData.Id, item["id"].ToString(), context, row);
        SetOutputValue(PrefillOutputData.DatoFra, item["fraAar"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.DatoTil, item["tilAar"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Verv, item["verv"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Institusjon, item["institusjon"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Tilleggsopplysninger, item["tilleggsopplysninger"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Hovedyrke, item["hovedyrke"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.Sortering, item["sortering"].ToString(), context, row);
				SetOutputValue(PrefillOutputData.OrganisasjonsnivaaId, item["organisasjonsnivaaId"].ToString(), context, row);
				// Runs only after all nine values have been set on the row.
				row.SetInitialState(context.Model);
      }
      // Counts array elements, not rows added: three elements with one skipped still log 3.
      Log.Debug("Trigger() slutt - frivilligeverv - Count: " + frivilligeverv.ToList().Count().ToString());

    }

    /// <summary>
    /// Static, so every instance of this prefill shares one logger.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiFrivilligevervMultipleInputPrefill>();

    /// <summary>
    /// Both properties forward directly to PrefillIntegration's lists, so setting them in the grid
    /// replaces the integration's own input and output configuration.
    /// </summary>
    public class PropertyGridObject : PropertyGridObjectBase<GarmezoBiografiFrivilligevervMultipleInputPrefill>
		{
			[Category("Preutfylling"), Description("Feltet som utløser preutfylling av data (i.e. oppslagsfeltet)."), Editor(typeof(MultipleSourceFieldEditor<PrefillInputData>), typeof(UITypeEditor))]
			public List<PrefillIntegrationInputField<PrefillInputData>> InputFields { get => PrefillIntegration.InputFields; set => PrefillIntegration.InputFields = value; }

			[Category("Preutfylling"), Description("Angir hvilke felter som skal preutfylles og med hvilke data"), Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
			public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields { get => PrefillIntegration.OutputFields; set => PrefillIntegration.OutputFields = value; }
		}
	}
}
