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
    /// <summary>
    /// Prefill field that offers every kommunestillingstype as a selectable option. It has no input
    /// fields, so the list is the same for every form.
    /// </summary>
    [Serializable]
    [InitializeOnStartup]
    [CustomField("NPOS_Biografikommunestillingstyper_MultipleInput_List", typeof(GarmezoBiografiKommunestillingstyperGridObject))]
    public class GarmezoBiografiKommunestillingstyperMultipleInputPrefill : NoInputPrefillIntegrationBase<GarmezoBiografiKommunestillingstyperMultipleInputPrefill.PrefillOutputData>
    {
        public class GarmezoBiografiKommunestillingstyperGridObject : PropertyGridObjectBase<GarmezoBiografiKommunestillingstyperMultipleInputPrefill>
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

        public enum PrefillOutputData
        {
            Stilling
        }

        #region Datautveksling

        /// <summary>
        /// Runs once per type, before first use. The helper and logger are static, so all instances
        /// share them.
        /// </summary>
        static GarmezoBiografiKommunestillingstyperMultipleInputPrefill()
        {
            Log = LogManager.GetLogger<GarmezoBiografiKommunestillingstyperMultipleInputPrefill>();
            _biografiHjelper = new BiografiHjelper();
            DateTime timeStart = DateTime.Now;
            // IsCompleted does not wait for the task. The elapsed time is logged only if the cache
            // refresh finished synchronously; otherwise the refresh goes on without a log line.
            if (_biografiHjelper.HentOgCacheNposBiografiHjelplister().GetAwaiter().IsCompleted)
            {
                TimeSpan timeElapsed = DateTime.Now - timeStart;
                Log.Info($"Kjørt Hjelplister cache oppdatering/refreshing on Kommunestillingstyper, seconds elapsed: {timeElapsed.TotalSeconds}");
            }
        }

        private static readonly ILog Log;

        [NonSerialized]
        private static BiografiHjelper _biografiHjelper;

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // Henter alle kommunestillingstypene fra Public API
            JToken kommunestillingstyper = await _biografiHjelper.GetKommunestillingsTyper();
            // A null result adds no options and skips the count log.
            if (kommunestillingstyper == null)
                return;
            foreach (JToken ks in kommunestillingstyper)
            {
                // Entries with an empty or missing "stilling" or "id" are left out. "stilling" is
                // the option text and "id" is its value.
                if (!string.IsNullOrEmpty(ks.Value<string>("stilling"))
                   && !string.IsNullOrEmpty(ks.Value<string>("id")))
                {
                    AddOutputOption(
                        PrefillOutputData.Stilling,
                        ks.Value<string>("stilling"),
                        ks.Value<string>("id"),
                        context,
                        continueOnNoMatch: false);
                }
            }
            // The count covers every entry received, including the ones skipped above.
            Log.Debug("Trigger() slutt - Kommunestillingstyper - Count: " + kommunestillingstyper.Count());
        }
        #endregion
    }
}
