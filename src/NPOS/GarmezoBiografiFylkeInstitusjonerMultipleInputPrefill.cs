/*
 * Supplies selectable institution options for a form field from a shared helper list, with no
 * input field involved. The static constructor creates one BiografiHjelper for the type and starts
 * loading the helper-list cache the first time the type is used. Trigger awaits
 * GetFylkeInstitusjoner and adds one option for each entry that has both a non-empty "institusjon"
 * and a non-empty "id". The grid object exposes only the output mappings to the designer.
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
    [CustomField("NPOS_BiografiFylkeInstitusjoner_MultipleInput_List", typeof(GarmezoBiografiFylkeInstitusjonerGridObject))]
    public class GarmezoBiografiFylkeInstitusjonerMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiFylkeInstitusjonerMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiFylkeInstitusjonerMultipleInputPrefill>();

        /// <summary>
        /// The load task is not awaited here; the log line is written only if the task had already
        /// finished when IsCompleted was read, so the elapsed time covers just the part that ran
        /// synchronously.
        /// </summary>
        static GarmezoBiografiFylkeInstitusjonerMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            var startTime = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted) Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on fylkeInstitusjoner, seconds elapsed: {(DateTime.Now - startTime).TotalSeconds}");
        }

        /// <summary>
        /// One helper is shared by every instance; it is set once, in the static constructor.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;
		
		public override async Task Trigger(PrefillIntegrationContext context)
		{
            var fylkeInstitusjoner = await _biografiHjelper.GetFylkeInstitusjoner();
            // A null list from the helper ends Trigger without adding options or logging.
            if (fylkeInstitusjoner == null) return;
            foreach (var item in fylkeInstitusjoner)
            {
                // Entries missing either value are skipped, so an entry with an id but an empty
                // institusjon yields no option.
                if(!string.IsNullOrEmpty(item.Value<string>("institusjon")) && !string.IsNullOrEmpty(item.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Institusjon, item.Value<string>("institusjon"), item.Value<string>("id"), context, false);
                }
            }
            // Count() walks the list again and counts all entries, skipped ones included.
            Log.Debug("Trigger() slutt - fylkeInstitusjoner - Count: " +  fylkeInstitusjoner.Count().ToString());
		}
		
		public enum PrefillOutputData
		{
            Institusjon
		}

        public class GarmezoBiografiFylkeInstitusjonerGridObject : PropertyGridObjectBase<GarmezoBiografiFylkeInstitusjonerMultipleInputPrefill>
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
