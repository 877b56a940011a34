/*
 * Fills a multiple-input list field with party levels fetched from BiografiHjelper. A static
 * constructor creates the class-wide logger and helper once and starts caching the helper lists.
 * Trigger logs its start, awaits the party levels, and adds each element that has both a nivaa
 * text and an id as an option under the Nivaa output. The nested grid object exposes the output
 * mapping under the Garmezo category.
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
    [CustomField("NPOS_BiografiPartinivaaer_MultipleInput_List", typeof(GarmezoBiografiPartinivaaerMultipleInputPrefill.GarmezoBiografiPartinivaaerPropertyGridObject))]
    public class GarmezoBiografiPartinivaaerMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiPartinivaaerMultipleInputPrefill.GarmezoBiografiPartinivaaerOutput>
    {
        /// <summary>
        /// Expression-bodied accessors forward to PrefillIntegration.OutputFields, so the grid
        /// holds no separate list.
        /// </summary>
        public class GarmezoBiografiPartinivaaerPropertyGridObject : PropertyGridObjectBase<GarmezoBiografiPartinivaaerMultipleInputPrefill>
        {
            [Category("Garmezo")]
            [Description("Felter som skal preutfylles.")]
            [Editor(typeof(OutputFieldEditor<GarmezoBiografiPartinivaaerOutput>), typeof(System.Drawing.Design.UITypeEditor))]
            public List<PrefillIntegrationOutputField<GarmezoBiografiPartinivaaerOutput>> OutputFields
            {
                get => this.PrefillIntegration.OutputFields;
                set => this.PrefillIntegration.OutputFields = value;
            }
        }

        /// <summary>
        /// Nivaa is the only output value, so all mapped fields receive the party level text and
        /// id.
        /// </summary>
        public enum GarmezoBiografiPartinivaaerOutput
        {
            Nivaa
        }

        #region Datautveksling

        /// <summary>
        /// The caching call is not awaited. IsCompleted is checked once, right away, so the elapsed
        /// time is logged only if caching had already completed by then.
        /// </summary>
        static GarmezoBiografiPartinivaaerMultipleInputPrefill()
        {
            Log = LogManager.GetLogger<GarmezoBiografiPartinivaaerMultipleInputPrefill>();
            _biografiHjelper = new BiografiHjelper();
            DateTime timeStart = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted)
            {
                TimeSpan timeElapsed = DateTime.Now - timeStart;
                Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on partinivaaer list, seconds elapsed: {timeElapsed.TotalSeconds}");
            }
        }
        private static readonly ILog Log;

        /// <summary>
        /// Static: one helper serves every instance of this class.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Unlike the end-of-method log, this start line is written even when the fetch later
            // returns null.
            Log.Debug("Start av NPOS_BiografiPartinivaaer_MultipleInput_List method");
            
            // Henter alle partinivåene fra Public API
            JToken partinivaaer = await _biografiHjelper.GetPartiNivaaer();
            // A null list ends the trigger after the start log, without options or a closing
            // count.
            if (partinivaaer == null)
                return;
            foreach (var item in partinivaaer)
            {
                // Both nivaa and id must be non-empty; an absent key gives null and the element is
                // dropped.
                if(!string.IsNullOrEmpty(item.Value<string>("nivaa")) 
                   && !string.IsNullOrEmpty(item.Value<string>("id")))
                {
                    AddOutputOption(
                        GarmezoBiografiPartinivaaerOutput.Nivaa, 
                        item.Value<string>("nivaa"), 
                        item.Value<string>("id"), 
                        context, 
                        continueOnNoMatch: false);
                }
            }
            // The logged count includes dropped elements. For 5 elements, 2 lacking nivaa, 3
            // options are added and Count: 5 is logged.
            Log.Debug("Trigger() slutt - partinivaaer - Count: " + partinivaaer.Count());
        }
        #endregion
    }
}
