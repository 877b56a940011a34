/*
 * Adds region names as selectable options on a form field, taken from the cached Biografi helper
 * lists and needing no input field. A static constructor creates one shared BiografiHjelper and
 * starts the helper-list cache refresh the first time the type is used. Trigger awaits
 * GetFylkeRegioner and calls AddOutputOption for each entry whose "navn" and "id" are both
 * non-empty, passing navn before id. The grid object exposes the output mappings only.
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
using eDocument.Base.OrganizationManagement;
using eDocument.Base.OrganizationManagement.AS;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [InitializeOnStartup]
    [CustomField("NPOS_BiografiFylkeRegioner_MultipleInput_List", typeof(GarmezoBiografiFylkeRegionerGridObject))]
    public class GarmezoBiografiFylkeRegionerMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiFylkeRegionerMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiFylkeRegionerMultipleInputPrefill>();

        /// <summary>
        /// IsCompleted is read once right after the call and the task is not awaited, so the info
        /// log appears only when the refresh finished synchronously.
        /// </summary>
        static GarmezoBiografiFylkeRegionerMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            var startTime = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted) Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on fylkeregioner list, seconds elapsed: {(DateTime.Now - startTime).TotalSeconds}");
        }

        /// <summary>
        /// Shared by all instances; there is no instance copy.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;
		
		public override async Task Trigger(PrefillIntegrationContext context)
		{
            var fylkeregioner = await _biografiHjelper.GetFylkeRegioner();
            // With a null list, Trigger returns before the loop and the log line.
            if (fylkeregioner == null) return;
            foreach (var item in fylkeregioner)
            {
                // Blank names or ids are filtered out; an entry with id "3" and an empty navn adds
                // nothing.
                if(!string.IsNullOrEmpty(item.Value<string>("navn")) && !string.IsNullOrEmpty(item.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Navn, item.Value<string>("navn"), item.Value<string>("id"), context, false);
                }
            }
            // Counts every entry in the list, including those the filter dropped.
            Log.Debug("Trigger() slutt - fylkeregioner - Count: " +  fylkeregioner.Count().ToString());
		}
		
		public enum PrefillOutputData
		{
			Navn
		}

        public class GarmezoBiografiFylkeRegionerGridObject : PropertyGridObjectBase<GarmezoBiografiFylkeRegionerMultipleInputPrefill>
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
