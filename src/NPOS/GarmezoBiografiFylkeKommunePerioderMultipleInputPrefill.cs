/*
 * Supplies selectable period options for a form field from the shared Biografi helper lists, with
 * no input field. The static constructor builds the type's single BiografiHjelper and starts
 * refreshing the helper-list cache, logging only if that finished synchronously. Trigger awaits
 * GetFylkekommunePerioder and adds an option for each entry whose "periode" and "id" are both
 * non-empty. The nested grid object forwards the output mapping list between the designer and the
 * integration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;
using eDocument.Controls;
using eDocument.Core;
using eDocument.Integration.Prefill;
using Newtonsoft.Json.Linq;
using Common.Logging;
using System.Diagnostics;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [InitializeOnStartup]
    [CustomField("NPOS_BiografiFylkekommunePerioder_MultipleInput_List", typeof(GarmezoBiografiFylkeKommunePerioderGridObject))]
    public class GarmezoBiografiFylkeKommunePerioderMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiFylkeKommunePerioderMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiFylkeKommunePerioderMultipleInputPrefill>();

        /// <summary>
        /// Runs once per type before first use; the cache task is not awaited, so Trigger may run
        /// before the refresh has finished.
        /// </summary>
        static GarmezoBiografiFylkeKommunePerioderMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            var startTime = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted) Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on FylkeKommunePerioder, seconds elapsed: {(DateTime.Now - startTime).TotalSeconds}");
        }

        /// <summary>
        /// Static and assigned only in the static constructor, so all instances share this helper.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;
		
		public override async Task Trigger(PrefillIntegrationContext context)
		{
            var fylkeKommunePerioder = await _biografiHjelper.GetFylkekommunePerioder();
            // A null result means no options are added and nothing is logged.
            if (fylkeKommunePerioder == null) return;
            foreach (var item in fylkeKommunePerioder)
            {
                // Both values are required; for example, an entry with "periode" set but an empty
                // "id" is dropped.
                if(!string.IsNullOrEmpty(item.Value<string>("periode")) && !string.IsNullOrEmpty(item.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Periode, item.Value<string>("periode"), item.Value<string>("id"), context, false);
                }
            }
            // The logged count is the full list length, not the number of options added.
            Log.Debug("Trigger() slutt - FylkeKommunePerioder - Count: " +  fylkeKommunePerioder.Count().ToString());
        }
		
		public enum PrefillOutputData
		{
			Periode
		}

        public class GarmezoBiografiFylkeKommunePerioderGridObject : PropertyGridObjectBase<GarmezoBiografiFylkeKommunePerioderMultipleInputPrefill>
		{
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
