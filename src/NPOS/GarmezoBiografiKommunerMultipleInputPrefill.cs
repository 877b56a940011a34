/*
 * Puts municipality names into a field's option list, using the Biografi helper lists that are
 * cached at type load, with no input field. The static constructor creates one BiografiHjelper for
 * all instances and starts its cache refresh. Trigger awaits GetKommuner and adds an option for
 * each entry with a non-empty "navn" and a non-empty "id". The grid object passes the output
 * mapping list through to the designer.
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
    [CustomField("NPOS_BiografiKommuner_MultipleInput_List", typeof(GarmezoBiografiKommunerGridObject))]
    public class GarmezoBiografiKommunerMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiKommunerMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiKommunerMultipleInputPrefill>();

        /// <summary>
        /// The refresh task is started but not awaited; the log line appears only if it had already
        /// completed when checked.
        /// </summary>
        static GarmezoBiografiKommunerMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            var startTime = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted) Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on kommuner list, seconds elapsed: {(DateTime.Now - startTime).TotalSeconds}");
        }

        /// <summary>
        /// One helper per type, shared by every instance.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;
		
		public override async Task Trigger(PrefillIntegrationContext context)
		{
            var kommuner = await _biografiHjelper.GetKommuner();
            // A null list ends Trigger with no options and no log line.
            if (kommuner == null) return;
            foreach (var item in kommuner)
            {
                // An entry missing either "navn" or "id", or holding an empty value for it, adds
                // no option.
                if(!string.IsNullOrEmpty(item.Value<string>("navn")) && !string.IsNullOrEmpty(item.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Navn, item.Value<string>("navn"), item.Value<string>("id"), context, false);
                }
            }
            // The count covers all entries, not only those that became options.
            Log.Debug("Trigger() slutt - kommuner list - Count: " +  kommuner.Count().ToString());
		}
		
		public enum PrefillOutputData
		{
			Navn
		}

        public class GarmezoBiografiKommunerGridObject : PropertyGridObjectBase<GarmezoBiografiKommunerMultipleInputPrefill>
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
