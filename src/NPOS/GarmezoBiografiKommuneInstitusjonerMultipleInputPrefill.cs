/*
 * Fills a field's choice list with municipal institutions from the shared Biografi helper data,
 * without reading any input field. The first use of the type runs the static constructor, which
 * creates the single BiografiHjelper and starts the helper-list cache load without waiting for it.
 * Trigger awaits GetKommuneInstitusjoner and adds an option for each entry holding non-empty
 * "institusjon" and "id" values, passing institusjon before id. The nested grid object gives the
 * designer the output mapping list.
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
    [CustomField("NPOS_BiografikommuneInstitusjoner_MultipleInput_List", typeof(GarmezoBiografiKommuneInstitusjonerGridObject))]
    public class GarmezoBiografiKommuneInstitusjonerMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiKommuneInstitusjonerMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiKommuneInstitusjonerMultipleInputPrefill>();

        /// <summary>
        /// Elapsed seconds are logged only when the cache task reports IsCompleted right away;
        /// otherwise the load continues in the background without a log line.
        /// </summary>
        static GarmezoBiografiKommuneInstitusjonerMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            var startTime = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted) Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on kommuneInstitusjoner, seconds elapsed: {(DateTime.Now - startTime).TotalSeconds}");
        }

        /// <summary>
        /// Static and shared across instances; assigned only in the static constructor above.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;
		
		public override async Task Trigger(PrefillIntegrationContext context)
		{
            var kommuneInstitusjoner = await _biografiHjelper.GetKommuneInstitusjoner();
            // A null list stops Trigger early with no options and no log.
            if (kommuneInstitusjoner == null) return;
            foreach (var item in kommuneInstitusjoner)
            {
                // An entry needs both keys with non-empty text, so an entry with only
                // "institusjon" set is skipped.
                if(!string.IsNullOrEmpty(item.Value<string>("institusjon")) && !string.IsNullOrEmpty(item.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Institusjon, item.Value<string>("institusjon"), item.Value<string>("id"), context, false);
                }
            }
            // Logs the length of the whole list, which can exceed the number of options added.
            Log.Debug("Trigger() slutt - kommuneInstitusjoner - Count: " +  kommuneInstitusjoner.Count().ToString());
		}
		
		public enum PrefillOutputData
		{
            Institusjon
		}

        public class GarmezoBiografiKommuneInstitusjonerGridObject : PropertyGridObjectBase<GarmezoBiografiKommuneInstitusjonerMultipleInputPrefill>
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
