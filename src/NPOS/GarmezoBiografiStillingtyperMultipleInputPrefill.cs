/*
 * Fills a list field with options from the helper's GetStillingTyper list, adding a Navn option
 * for each entry that carries both navn and id. The static constructor builds this type's own
 * BiografiHjelper once and starts its HentOgCacheNposBiografiHjelplister call without waiting for
 * it. No input fields are read, and the grid object edits only the output mapping.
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
    [CustomField("NPOS_BiografiStillingtyper_MultipleInput_List", typeof(GarmezoBiografiStillingtyperGridObject))]
    [InitializeOnStartup]
    [Serializable]
    public class GarmezoBiografiStillingtyperMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiStillingtyperMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiStillingtyperMultipleInputPrefill>();
        /// <summary>
        /// One helper per type, shared by every instance of this class and created before the first
        /// Trigger runs.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        static GarmezoBiografiStillingtyperMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            DateTime startTime = DateTime.Now;
            // IsCompleted is checked without awaiting, so startup does not wait for the load. The
            // elapsed seconds are logged only when the task was already complete on return.
            var cacheLoadedInstantly = _biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted;
            TimeSpan elapsedTime = DateTime.Now - startTime;
            if (cacheLoadedInstantly )
            {
                Log.Info(string.Format("Kjørt Hjelplister cache oppdatering/refreshing on stillingtyper list, seconds elapsed: {0}", elapsedTime.TotalSeconds));
            }
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            JToken stillingtyper = await _biografiHjelper.GetStillingTyper();

            // A null result leaves the field with no options and skips the count log.
            if (stillingtyper == null) return;

            foreach (var stillingtype in stillingtyper)
            {
                // Both navn and id must be non-empty. An entry lacking either, or one where a key
                // is absent so that Value returns null, adds nothing.
                if(!String.IsNullOrEmpty(stillingtype.Value<string>("navn")) && !String.IsNullOrEmpty(stillingtype.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Navn, stillingtype.Value<string>("navn"), stillingtype.Value<string>("id"), context, false);
                }
            }

            // The count covers all entries returned, not just those that became options.
            Log.Debug(string.Format("Trigger() slutt - stillingtyper - Count: {0}", stillingtyper.Count().ToString()));
        }

        [Serializable]
        public class GarmezoBiografiStillingtyperGridObject : PropertyGridObjectBase<GarmezoBiografiStillingtyperMultipleInputPrefill>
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
            Navn
        }
    }
}
