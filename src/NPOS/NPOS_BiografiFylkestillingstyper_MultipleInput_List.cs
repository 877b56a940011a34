/*
 * Fills a multiple-input list field with county position types fetched through a shared
 * BiografiHjelper. The static constructor sets up the logger and helper once and starts caching
 * the helper lists. Trigger then awaits the position types and passes each usable element to
 * AddOutputOption under the single Stilling output. The nested grid object lets the designer
 * choose which output fields receive that data.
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
    [CustomField("NPOS_BiografiFylkestillingstyper_MultipleInput_List", typeof(GarmezoBiografiFylkestillingstyperGridObject))]
    public class GarmezoBiografiFylkestillingstyperMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiFylkestillingstyperMultipleInputPrefill.PrefillOutputData>
    {
        /// <summary>
        /// The property passes straight through to the integration's OutputFields, so a grid edit
        /// changes the integration's own list.
        /// </summary>
        public class GarmezoBiografiFylkestillingstyperGridObject : PropertyGridObjectBase<GarmezoBiografiFylkestillingstyperMultipleInputPrefill>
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
        /// Stilling is the only member, so it is the only output an OutputFields entry can target.
        /// </summary>
        public enum PrefillOutputData
        {
            Stilling
        }

        #region Datautveksling

        /// <summary>
        /// Runs once per class before first use. The caching task is not awaited. IsCompleted is
        /// read at once, so the elapsed time is logged only if the task had already finished;
        /// otherwise nothing is logged here.
        /// </summary>
        static GarmezoBiografiFylkestillingstyperMultipleInputPrefill()
        {
            Log = LogManager.GetLogger<GarmezoBiografiFylkestillingstyperMultipleInputPrefill>();
            _biografiHjelper = new BiografiHjelper();
            DateTime timeStart = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted)
            {
                TimeSpan timeElapsed = DateTime.Now - timeStart;
                Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on fylkestillingstyper list, seconds elapsed: {timeElapsed.TotalSeconds}");
            }
        }

        private static readonly ILog Log;

        /// <summary>
        /// Static, so every instance of this class uses this one helper.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Henter alle fylkestillingstypene fra Public API
            JToken fylkestillingstyper = await _biografiHjelper.GetFylkestillingsTyper();
            // A null result ends the trigger with no options and no debug log line.
            if (fylkestillingstyper == null)
                return;
            foreach (JToken fs in fylkestillingstyper)
            {
                // Value<string> gives null for an absent key, so elements missing either stilling
                // or id, or holding an empty one, are skipped.
                if (!string.IsNullOrEmpty(fs.Value<string>("stilling"))
                   && !string.IsNullOrEmpty(fs.Value<string>("id")))
                {
                    AddOutputOption(
                        PrefillOutputData.Stilling,
                        fs.Value<string>("stilling"),
                        fs.Value<string>("id"),
                        context,
                        continueOnNoMatch: false);
                }
            }
            // Count() covers every child token, including skipped ones. For 5 elements where 1
            // lacks an id, 4 options are added but the log still says Count: 5.
            Log.Debug("Trigger() slutt - fylkestillingstyper - Count: " + fylkestillingstyper.Count());
        }
        #endregion
    }
}
