/*
 * Fills a list field with options from the helper's GetStyrevervTyper list, using each entry's
 * type and id and adding one Type option per entry where both are non-empty. A static
 * BiografiHjelper is built once for this type in the static constructor, which also starts
 * HentOgCacheNposBiografiHjelplister without awaiting it. No inputs are read, and the grid object
 * edits only the output field mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading.Tasks;
using eDocument.Controls;
using eDocument.Core;
using eDocument.Integration.Prefill;
using Common.Logging;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Garmezo.Preutfylling.NPOS
{
    [CustomField("NPOS_BiografiStyrevervtyper_MultipleInput_List", typeof(GarmezoBiografiStyrevervtyperGridObject))]
    [InitializeOnStartup]
    [Serializable]
    public class GarmezoBiografiStyrevervtyperMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiStyrevervtyperMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiStyrevervtyperMultipleInputPrefill>();
        /// <summary>
        /// Shared by all instances of this class and never replaced after the static constructor
        /// sets it.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;


        static GarmezoBiografiStyrevervtyperMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            DateTime startTime = DateTime.Now;
            // Only a task that is already complete on return triggers the info log. Otherwise the
            // constructor returns at once and the elapsed time is dropped.
            var cacheLoadedInstantly = _biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted;
            TimeSpan elapsedTime = DateTime.Now - startTime;
            if (cacheLoadedInstantly)
            { 
                Log.Info(string.Format("Kjørt Hjelplister cache oppdatering/refreshing on styrevervtyper list, seconds elapsed: {0}", elapsedTime.TotalSeconds));
            }
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            JToken styrevervtyper = await _biografiHjelper.GetStyrevervTyper();

            // With no list, no options are added and no count is logged.
            if (styrevervtyper == null) return;

            foreach (var styrevervType in styrevervtyper)
            {
                // This list is keyed on type rather than navn, so an entry like
                // {"type":"","id":"5"} is skipped.
                if (!String.IsNullOrEmpty(styrevervType.Value<string>("type")) && !String.IsNullOrEmpty(styrevervType.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Type, styrevervType.Value<string>("type"), styrevervType.Value<string>("id"), context, false);
                }
            }

            // Logs the total number of entries, including those filtered out above.
            Log.Debug(string.Format("Trigger() slutt - styrevervtyper - Count: {0}", styrevervtyper.Count().ToString()));
        }

        [Serializable]
        public class GarmezoBiografiStyrevervtyperGridObject : PropertyGridObjectBase<GarmezoBiografiStyrevervtyperMultipleInputPrefill>
        {
            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }

        public enum PrefillOutputData
        {
            Type
        }
    }
}
