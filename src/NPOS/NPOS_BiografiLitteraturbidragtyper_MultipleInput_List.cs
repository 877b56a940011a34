/*
 * Fills a multiple-input list field with literature contribution types taken from BiografiHjelper.
 * The static constructor runs once to create the class-wide logger and helper and start caching
 * the helper lists. Each Trigger awaits the contribution types and turns every element that has
 * both a bidrag text and an id into an output option under Bidrag. The grid object exposes the
 * output-field mapping for editing in the designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using eDocument.Controls;
using eDocument.Core;
using eDocument.Integration.Prefill;
using Newtonsoft.Json.Linq;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    [InitializeOnStartup]
    [CustomField("NPOS_BiografiLitteraturbidragtyper_MultipleInput_List", typeof(GarmezoBiografiLitteraturbidragtyperGridObject))]
    public class GarmezoBiografiLitteraturbidragtyperMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiLitteraturbidragtyperMultipleInputPrefill.PrefillOutputData>
    {
        /// <summary>
        /// Getter and setter delegate to PrefillIntegration, so the grid holds no list of its own.
        /// </summary>
        public class GarmezoBiografiLitteraturbidragtyperGridObject : PropertyGridObjectBase<GarmezoBiografiLitteraturbidragtyperMultipleInputPrefill>
        {
            [Category("Preutfylling")]
            [Description("Angir hvilke felter som skal preutfylles og med hvilke data")]
            [Editor(typeof(OutputFieldEditor<PrefillOutputData>), typeof(System.Drawing.Design.UITypeEditor))]
            public List<PrefillIntegrationOutputField<PrefillOutputData>> OutputFields
            {
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }

        /// <summary>
        /// Bidrag is the single output, so every mapped field receives the contribution text and
        /// id.
        /// </summary>
        public enum PrefillOutputData
        {
            Bidrag
        }

        #region Datautveksling

        /// <summary>
        /// The returned task is only checked, never awaited. A task still running when IsCompleted
        /// is read produces no log line, and the timing reflects only the synchronous part of the
        /// call.
        /// </summary>
        static GarmezoBiografiLitteraturbidragtyperMultipleInputPrefill()
        {
            Log = LogManager.GetLogger<GarmezoBiografiLitteraturbidragtyperMultipleInputPrefill>();
            _biografiHjelper = new BiografiHjelper();
            DateTime timeStart = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted)
            {
                TimeSpan timeElapsed = DateTime.Now - timeStart;
                Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on litteraturbidragtyper list, seconds elapsed: {timeElapsed.TotalSeconds}");
            }
        }

        private static readonly ILog Log;

        /// <summary>
        /// Shared by all instances of this class; it is created once in the static constructor.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Henter alle litteraturbidragtypene fra Public API
            JToken litteraturbidragtyper = await _biografiHjelper.GetLitteraturBidragTyper();
            // On a null result the method returns before the loop and before the debug log.
            if (litteraturbidragtyper == null)
                return;
            foreach (JToken lbidrag in litteraturbidragtyper)
            {
                // Both bidrag and id must be non-empty; a missing key reads as null and the
                // element is skipped without any log entry.
                if (!string.IsNullOrEmpty(lbidrag.Value<string>("bidrag"))
                   && !string.IsNullOrEmpty(lbidrag.Value<string>("id")))
                {
                    AddOutputOption(
                        PrefillOutputData.Bidrag,
                        lbidrag.Value<string>("bidrag"),
                        lbidrag.Value<string>("id"),
                        context,
                        continueOnNoMatch: false);
                }
            }
            // The count includes elements filtered out above. With 3 elements, one having an empty
            // bidrag, 2 options are added and Count: 3 is logged.
            Log.Debug("Trigger() slutt - litteraturbidragtyper - Count: " + litteraturbidragtyper.Count());
        }
        #endregion
    }
}
