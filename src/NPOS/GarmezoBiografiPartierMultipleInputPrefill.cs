/*
 * Fills a list field with options from the helper's GetPartier list, adding one Navn option per
 * entry that has both a navn and an id. The helper is a static BiografiHjelper built once for this
 * type in the static constructor, which also starts the helper's
 * HentOgCacheNposBiografiHjelplister call. Trigger reads no input fields, and the grid object
 * exposes only the output field mapping.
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
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Garmezo.Preutfylling.NPOS
{
    [CustomField("NPOS_BiografiPartier_MultipleInput_List", typeof(GarmezoBiografiPartierPropertyGridObject))]
    [InitializeOnStartup]
    [Serializable]
    public class GarmezoBiografiPartierMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiPartierMultipleInputPrefill.GarmezoBiografiPartierOutput>
    {
        private static readonly ILog Log = LogManager.GetLogger<GarmezoBiografiPartierMultipleInputPrefill>();

        /// <summary>
        /// Static, so every instance of this class shares one helper; each of the other list
        /// prefills builds its own.
        /// </summary>
        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        static GarmezoBiografiPartierMultipleInputPrefill()
        {
            _biografiHjelper = new BiografiHjelper();
            DateTime startTime = DateTime.Now;
            // The returned task is not awaited. IsCompleted is read at once, so the constructor
            // never blocks, and the timing log appears only if the task had already finished
            // synchronously.
            var cacheLoadedInstantly = _biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted;
            TimeSpan elapsedTime = DateTime.Now - startTime;
            if (cacheLoadedInstantly)
            {
                Log.Info(string.Format("Kjørt Hjelplister cache oppdatering/refreshing on Partier list, seconds elapsed: {0}", elapsedTime.TotalSeconds));
            }
        }

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            JToken partier = await _biografiHjelper.GetPartier();

            // A null list adds no options and skips the count log.
            if (partier == null) return;

            foreach (var parti in partier)
            {
                // Entries whose navn or id is missing or empty are skipped, so
                // {"navn":"A","id":""} adds nothing.
                if (!String.IsNullOrEmpty(parti.Value<string>("navn")) && !String.IsNullOrEmpty(parti.Value<string>("id")))
                {
                    AddOutputOption(GarmezoBiografiPartierOutput.Navn, parti.Value<string>("navn"), parti.Value<string>("id"), context, false);
                }
            }

            // Counts every entry in partier, skipped ones included, so the logged number can
            // exceed the options added.
            Log.Debug(string.Format("Trigger() slutt - Partier - Count: {0}", partier.Count().ToString()));
        }

        [Serializable]
        public class GarmezoBiografiPartierPropertyGridObject : PropertyGridObjectBase<GarmezoBiografiPartierMultipleInputPrefill>
        {
            [Category("Garmezo")]
            [Description("Felter som skal preutfylles.")]
            [Editor(typeof(OutputFieldEditor<GarmezoBiografiPartierOutput>), typeof(UITypeEditor))]
            public List<PrefillIntegrationOutputField<GarmezoBiografiPartierOutput>> OutputFields
            {
                get { return PrefillIntegration.OutputFields; }
                set { PrefillIntegration.OutputFields = value; }
            }
        }

        public enum GarmezoBiografiPartierOutput
        {
            Navn
        }
    }
}
