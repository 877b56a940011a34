/*
 * Fills a list field with options from the helper's GetUtdannelsesTyper list, adding a Type option
 * for each entry with a non-empty type and id. The static constructor creates this type's
 * BiografiHjelper once and kicks off HentOgCacheNposBiografiHjelplister without blocking on it.
 * Trigger takes no input fields, and the grid object exposes only the output mapping.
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
    [CustomField("NPOS_BiografiUtdannelsestyper_MultipleInput_List", typeof(GarmezoBiografiUtdannelsestyperGridObject))]
    [InitializeOnStartup]
    [Serializable]
    public class GarmezoBiografiUtdannelsestyperMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiUtdannelsestyperMultipleInputPrefill.PrefillOutputData>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiUtdannelsestyperMultipleInputPrefill>();
        /// <summary>
        /// Static, so all instances of this class await the same helper in Trigger.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;


        static GarmezoBiografiUtdannelsestyperMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            DateTime startTime = DateTime.Now;
            // The task is inspected, not awaited, so the constructor does not wait for the load.
            // The seconds are logged only when the load had already finished on return.
            var cacheLoadedInstantly = _biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted;
            TimeSpan elapsedTime = DateTime.Now - startTime;
            if (cacheLoadedInstantly)
            {
               Log.Info(string.Format("Kjørt Hjelplister cache oppdatering/refreshing on utdannelsestyper list, seconds elapsed: {0}", elapsedTime.TotalSeconds));
            }
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            JToken utdannelsestyper = await _biografiHjelper.GetUtdannelsesTyper();

            // A null result ends Trigger with no options added and no count logged.
            if (utdannelsestyper == null) return;

            foreach (var utdannelsestype in utdannelsestyper)
            {
                // Skips entries whose type or id is empty or absent. For example, {"type":"A"}
                // with no id adds nothing.
                if (!String.IsNullOrEmpty(utdannelsestype.Value<string>("type")) && !String.IsNullOrEmpty(utdannelsestype.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Type, utdannelsestype.Value<string>("type"), utdannelsestype.Value<string>("id"), context, false);
                }
            }

            // The count is of every entry returned, whether or not it became an option.
            Log.Debug(string.Format("Trigger() slutt - utdannelsestyper - Count: {0}", utdannelsestyper.Count().ToString()));
        }

        [Serializable]
        public class GarmezoBiografiUtdannelsestyperGridObject : PropertyGridObjectBase<GarmezoBiografiUtdannelsestyperMultipleInputPrefill>
        {
            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                // Passes straight through to the integration's OutputFields, so edits in the grid
                // change the integration itself.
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
