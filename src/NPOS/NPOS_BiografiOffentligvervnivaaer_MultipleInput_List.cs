/*
 * Fills a multiple-input list field with the levels of public offices fetched via BiografiHjelper.
 * The static constructor creates the logger and a helper shared by the class and starts caching
 * the helper lists once. Trigger awaits the level list and adds one option under Nivaa for each
 * element that carries both a nivaa text and an id. The nested grid object lets the designer map
 * those options onto form fields.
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
    [CustomField("NPOS_BiografiOffentligvervnivaaer_MultipleInput_List", typeof(GarmezoBiografiOffentligvervnivaaerGridObject))]
    public class GarmezoBiografiOffentligvervnivaaerMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiOffentligvervnivaaerMultipleInputPrefill.PrefillOutputData>
    {
        /// <summary>
        /// Reads and writes go straight to the integration's OutputFields, so the designer edits
        /// the integration's mapping directly.
        /// </summary>
        public class GarmezoBiografiOffentligvervnivaaerGridObject : PropertyGridObjectBase<GarmezoBiografiOffentligvervnivaaerMultipleInputPrefill>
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
        /// Nivaa is the sole output value this integration can deliver.
        /// </summary>
        public enum PrefillOutputData
        {
            Nivaa
        }

        #region Datautveksling

        /// <summary>
        /// The caching call is started but not awaited. The elapsed seconds are logged only when
        /// the task is already complete at the moment IsCompleted is checked.
        /// </summary>
        static GarmezoBiografiOffentligvervnivaaerMultipleInputPrefill()
        {
            Log = LogManager.GetLogger<GarmezoBiografiOffentligvervnivaaerMultipleInputPrefill>();
            _biografiHjelper = new BiografiHjelper();
            DateTime timeStart = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted)
            {
                TimeSpan timeElapsed = DateTime.Now - timeStart;
                Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on offentligvervnivaaer list, seconds elapsed: {timeElapsed.TotalSeconds}");
            }
        }

        private static readonly ILog Log;

        /// <summary>
        /// One helper per class, reused by every Trigger call on any instance.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Henter alle offentligvervnivåene fra Public API
            JToken offentligvervnivaaer = await _biografiHjelper.GetOffentligvervNivaaer();
            // When no list comes back, no options are added and nothing is logged.
            if (offentligvervnivaaer == null)
                return;
            foreach (JToken vnivaa in offentligvervnivaaer)
            {
                // An element needs a non-empty nivaa and a non-empty id. Value<string> returns
                // null for a missing key, which fails this test.
                if (!string.IsNullOrEmpty(vnivaa.Value<string>("nivaa"))
                   && !string.IsNullOrEmpty(vnivaa.Value<string>("id")))
                {
                    AddOutputOption(
                        PrefillOutputData.Nivaa,
                        vnivaa.Value<string>("nivaa"),
                        vnivaa.Value<string>("id"),
                        context,
                        continueOnNoMatch: false);
                }
            }
            // This counts all child tokens, not options added. For example, 4 elements with 1
            // lacking nivaa gives 3 options and logs Count: 4.
            Log.Debug("Trigger() slutt - offentligvervnivaaer - Count: " + offentligvervnivaaer.Count());
        }
        #endregion
    }
}
