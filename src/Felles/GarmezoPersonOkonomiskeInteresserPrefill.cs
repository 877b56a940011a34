/*
 * Downloads a JSON array from a web API and adds one row per element to a list field, filling two
 * text columns per row. Trigger combines the EposApiBaseUrl app setting with a fixed path, fetches
 * the body with an HttpClient used only for this call, and parses it with JArray.Parse. Each
 * element gets a new row under OkonomiskeInteresse, receives Interesse and InteresseTekst values,
 * and then has SetInitialState called on it. The property grid class lets the designer edit the
 * prefill's OutputFields list, and the enum declares the fields with their OutputField metadata.
 */
using Common.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument.Controls;
using eDocument.Integration.Prefill;

namespace Garmezo.Preutfylling.Felles
{
    /// <summary>
    /// Preutfyllinger - Felles.OkonomiskeInteresser.I
    /// </summary>
    [Serializable, CustomField("Garmezo_Felles_OkonomiskeInteresser", typeof(GarmezoPersonOkonomiskeInteresserPropertyGridObject))]
    public class GarmezoPersonOkonomiskeInteresserPrefill : NoInputPrefillIntegrationBase<GarmezoPersonOkonomiskeInteresserOutput>
    {
        /// <summary>
        /// Log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonOkonomiskeInteresserPrefill>();

        /// <summary>
        /// Når kolonnen skal oppdateres
        /// </summary>
        /// <param name="context">konteksten</param>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // No slash is inserted between setting and path, so the base value must supply the
            // trailing one; a missing setting leaves only the relative path, which new Uri rejects
            // with an exception.
            string strApiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Felles/OkonomiskeInteresser";

            Log.Debug($"Trigger() start - kaller: {strApiUrl}");
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // A non-success HTTP status makes GetStringAsync throw, so no rows are added for
                // that call.
                string result = await httpClient.GetStringAsync(new Uri(strApiUrl));

                // Anything other than a JSON array at the top level, including malformed text,
                // makes JArray.Parse throw.
                var listObjects = JArray.Parse(result);
                foreach (var objItem in listObjects)
                {
                    // One row is requested per element; a null result skips that element without
                    // writing values.
                    var row = AddRow(GarmezoPersonOkonomiskeInteresserOutput.OkonomiskeInteresse, context);
                    if (row != null)
                    {
                        // Elements must carry interesse and interesseTekst keys, because a missing
                        // key gives null from the indexer and the ToString call then throws.
                        SetOutputValue(GarmezoPersonOkonomiskeInteresserOutput.Interesse, objItem["interesse"].ToString(), context, row);
                        SetOutputValue(GarmezoPersonOkonomiskeInteresserOutput.InteresseTekst, objItem["interesseTekst"].ToString(), context, row);
                        // This runs only after both values are set on the row.
                        row.SetInitialState(context.Model);
                    }
                }
                // The count covers every parsed element, including any skipped by a null row, so
                // it can exceed the number of rows added.
                Log.Debug($"Trigger() slutt - Count: {listObjects.Count.ToString()}");
            }
        }
    }

    /// <summary>
    /// Preutfyllinger - Felles.OkonomiskeInteresser.II
    /// </summary>
    public class GarmezoPersonOkonomiskeInteresserPropertyGridObject : PropertyGridObjectBase<GarmezoPersonOkonomiskeInteresserPrefill>
    {
        /// <summary>
        /// Felter som skal preutfylles
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonOkonomiskeInteresserOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonOkonomiskeInteresserOutput>> OutputFields
        {
            // Get and set both pass straight through to the PrefillIntegration instance, so edits
            // in the grid land on the prefill's field list.
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }

    /// <summary>
    /// Felter for "Garmezo.Person.OkonomiskeInteresser"
    /// </summary>
    public enum GarmezoPersonOkonomiskeInteresserOutput
    {
        /// <summary>
        /// The second argument matches the member name; "liste" sits on the member used with
        /// AddRow, and "tekst" on the two columns set per row.
        /// </summary>
        [OutputField("Økonomiske interesser", "OkonomiskeInteresse", "Økonomiske interesser", "liste")]
        OkonomiskeInteresse,

        [OutputField("Økonomiske interessekode", "Interesse", "Økonomiske interesser", "tekst")]
        Interesse,

        [OutputField("Økonomiske interesser (ev innforst. av forkortelser)", "InteresseTekst", "Økonomiske interesser", "tekst")]
        InteresseTekst
    }
}
