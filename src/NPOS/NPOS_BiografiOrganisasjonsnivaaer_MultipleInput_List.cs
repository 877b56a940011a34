/*
 * Fills a multiple-input list field with organisation levels fetched through BiografiHjelper. The
 * static constructor runs once per class to set up the logger and shared helper and to start
 * caching the helper lists. Trigger awaits the level list and adds one option under Nivaa for each
 * element holding both a nivaa text and an id. The nested grid object lets the designer edit which
 * fields receive these options.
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
    [CustomField("NPOS_BiografiOrganisasjonsnivaaer_MultipleInput_List", typeof(GarmezoBiografiOrganisasjonsnivaaerGridObject))]
    public class GarmezoBiografiOrganisasjonsnivaaerMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiOrganisasjonsnivaaerMultipleInputPrefill.PrefillOutputData>
    {
        /// <summary>
        /// OutputFields reads and writes the integration's list directly, so grid edits apply to
        /// the integration itself.
        /// </summary>
        public class GarmezoBiografiOrganisasjonsnivaaerGridObject : PropertyGridObjectBase<GarmezoBiografiOrganisasjonsnivaaerMultipleInputPrefill>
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
        /// Nivaa is the single selectable output for this field.
        /// </summary>
        public enum PrefillOutputData
        {
            Nivaa
        }

        #region Datautveksling

        /// <summary>
        /// The caching task is not awaited. Timing is logged only if IsCompleted is already true on
        /// this check; a task still running is left to finish by itself.
        /// </summary>
        static GarmezoBiografiOrganisasjonsnivaaerMultipleInputPrefill()
        {
            Log = LogManager.GetLogger<GarmezoBiografiOrganisasjonsnivaaerMultipleInputPrefill>();
            _biografiHjelper = new BiografiHjelper();
            DateTime timeStart = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted)
            {
                TimeSpan timeElapsed = DateTime.Now - timeStart;
                Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on organisasjonsnivaaer list, seconds elapsed: {timeElapsed.TotalSeconds}");
            }
        }

        private static readonly ILog Log;

        /// <summary>
        /// Class-wide helper shared by all instances and created only in the static constructor.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Henter alle organisasjonsnivåene fra Public API
            JToken organisasjonsnivaaer = await _biografiHjelper.GetOrganisasjonsNivaaer();
            // A null result returns at once, so no options are added and no count is logged.
            if (organisasjonsnivaaer == null)
                return;
            foreach (JToken onivaa in organisasjonsnivaaer)
            {
                // Elements missing nivaa or id, or holding an empty string there, are skipped
                // silently.
                if (!string.IsNullOrEmpty(onivaa.Value<string>("nivaa"))
                   && !string.IsNullOrEmpty(onivaa.Value<string>("id")))
                {
                    AddOutputOption(
                        PrefillOutputData.Nivaa,
                        onivaa.Value<string>("nivaa"),
                        onivaa.Value<string>("id"),
                        context,
                        continueOnNoMatch: false);
                }
            }
            // Counts all elements, not only the added ones. For 2 elements where 1 has an empty
            // id, 1 option is added and Count: 2 is logged.
            Log.Debug("Trigger() slutt - organisasjonsnivaaer - Count: " + organisasjonsnivaaer.Count());
        }
        #endregion
    }
}
