/*
 * Fills a multiple-input list field with public office types obtained from BiografiHjelper. A
 * static constructor runs once per class, creating the logger and the shared helper and starting
 * the helper-list cache. Trigger awaits the office types and offers each element with a non-empty
 * type and id as an option under Type. The grid object exposes the output-field mapping to the
 * designer's property editor.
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
    [CustomField("NPOS_BiografiOffentligvervtyper_MultipleInput_List", typeof(GarmezoBiografioffentligvervtyperGridObject))]
    public class GarmezoBiografioffentligvervtyperMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografioffentligvervtyperMultipleInputPrefill.PrefillOutputData>
    {
        /// <summary>
        /// Pass-through property: the grid edits PrefillIntegration.OutputFields in place and keeps
        /// no state of its own.
        /// </summary>
        public class GarmezoBiografioffentligvervtyperGridObject : PropertyGridObjectBase<GarmezoBiografioffentligvervtyperMultipleInputPrefill>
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
        /// Type is the only output, so every mapped field gets the office type text with its id.
        /// </summary>
        public enum PrefillOutputData
        {
            Type
        }

        #region Datautveksling

        /// <summary>
        /// IsCompleted is read straight after the call and the task is not awaited. The Info line
        /// appears only if caching had already finished by then.
        /// </summary>
        static GarmezoBiografioffentligvervtyperMultipleInputPrefill()
        {
            Log = LogManager.GetLogger<GarmezoBiografioffentligvervtyperMultipleInputPrefill>();
            _biografiHjelper = new BiografiHjelper();
            DateTime timeStart = DateTime.Now;
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted)
            {
                TimeSpan timeElapsed = DateTime.Now - timeStart;
                Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on offentligvervtyper, seconds elapsed: {timeElapsed.TotalSeconds}");
            }
        }

        private static readonly ILog Log;

        /// <summary>
        /// Static and created once, so all instances of this class share the same helper.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Henter alle Offentligvervtyper fra Public API
            JToken offentligvervtyper = await _biografiHjelper.GetOffentligvervTyper();
            // A null list exits early; the debug count below is then not written.
            if (offentligvervtyper == null)
                return;
            foreach (var item in offentligvervtyper)
            {
                // An element is offered only when both type and id hold text; an absent key reads
                // as null and is skipped.
                if(!string.IsNullOrEmpty(item.Value<string>("type")) 
                   && !string.IsNullOrEmpty(item.Value<string>("id")))
                {
                    AddOutputOption(
                        PrefillOutputData.Type, 
                        item.Value<string>("type"), 
                        item.Value<string>("id"), 
                        context, 
                        continueOnNoMatch: false);
                }
            }
            // Count() covers every element, including skipped ones. With 6 elements and 2 lacking
            // an id, 4 options are added while Count: 6 is logged.
            Log.Debug("Trigger() slutt - offentligvervtyper - Count: " + offentligvervtyper.Count());
        }
        #endregion
    }
}
