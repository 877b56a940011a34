using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using eDocument.Common.Logging;
using eDocument.Core;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using eDocument.DocPoint.Klargjor;

namespace Garmezo.Preutfylling.NPOS
{
    /// <summary>
    /// Offers family types from the helper's cached lists as choices. It has no input field, and
    /// every instance of the class reads one shared helper.
    /// </summary>
    [Serializable]
    [InitializeOnStartup]
    [CustomField("NPOS_BiografiFamilietyper_MultipleInput_List", typeof(GarmezoBiografiFamilietyperPropertyGridObject))]
    public class GarmezoBiografiFamilietyperMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiFamilietyperMultipleInputPrefill.PrefillOutputData>
    {
        //Statisk definering av _log
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiFamilietyperMultipleInputPrefill>();
        //Klasse scope definering av _biografiHjelper med NonSerialized atributt.
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        /// <summary>
        /// Konfigurasjonsklassen for oppslagsfeltet (property grid control).
        /// </summary>
        public class GarmezoBiografiFamilietyperPropertyGridObject : PropertyGridObjectBase<GarmezoBiografiFamilietyperMultipleInputPrefill>
        {
            /// <summary>
            /// Angir hvilke felter som skal preutfylles inkludert hvilke data. 
            /// </summary>
            [Category("Preutfylling"), Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                // The grid reads and writes the integration's list directly, so setting it
                // replaces the list the integration uses.
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }

        //** Static constructor used to refresh cache */
        static GarmezoBiografiFamilietyperMultipleInputPrefill()
        {
            // Runs once for this type, on first use, and starts the helper's cache refresh without
            // awaiting it. The info line below is written only if that task had already completed
            // when checked.
            _biografiHjelper = new BiografiHjelper();
            var curTime = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted) //! Test, da den normalt ikke er completed, noe som var en logisk feiltagelse
            {
                var elapsedTime = DateTime.Now - curTime;
                Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on familietyper list, seconds elapsed: {elapsedTime.TotalSeconds}");
            }
        }

        // Dette blir  trigga av "oppslaget". 
        // Legger til familietypene fra hjelpelistene som valg.
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // The helper is static, so every trigger in this class reads the same cache.
            var familietyper = await _biografiHjelper.GetFamilieTyper();

            if (familietyper == null) return;

            // An item is offered only if both "navn" and "id" are non-empty; others are skipped
            // without notice.
            foreach (var type in familietyper)
            {
                if (!string.IsNullOrEmpty(type.Value<string>("navn")) && !string.IsNullOrEmpty(type.Value<string>("id")))
                {
                    AddOutputOption(PrefillOutputData.Navn, type.Value<string>("navn"), type.Value<string>("id"), context, false);
                }
            }
            // Counts every item, skipped ones included. Five items with one lacking an id give
            // four options but log Count: 5.
            Log.Debug("Trigger() slutt - familietyper - Count: " + familietyper.Count().ToString());
        }

        /// <summary>
        /// PrefillOutputData inneholder oppsettet av de ulike utdataingene som skal kunne bli resultatet av oppslaget i NPOS (i.e. hvilke felter det skal være lov å konfigurere med NPOS som datakilde).
        /// </summary>
        public enum PrefillOutputData
        {
            Navn
        }
    }
}
