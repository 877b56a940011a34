/*
 * Fetches a JSON array from a web API and turns each element into a row of a list field with three
 * text columns. Trigger builds the address from the EposApiBaseUrl app setting, downloads the body
 * with an HttpClient that lives only for the call, and parses it with JArray.Parse. For each
 * element it asks the base class for a new row under Departement, then writes DepKode, DepNavn and
 * Passiv into that row. The property grid class hands the prefill's OutputFields list to the
 * designer, and the enum supplies the field identifiers and their OutputField metadata.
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
    /// Preutfyllinger - Felles.Departementer.I
    /// </summary>
    [Serializable, CustomField("Garmezo_Felles_Departementer", typeof(GarmezoPersonDepartementerPropertyGridObject))]
    public class GarmezoPersonDepartementerPrefill : NoInputPrefillIntegrationBase<GarmezoPersonDepartementerOutput>
    {
        /// <summary>
        /// Log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonDepartementerPrefill>();

        /// <summary>
        /// Når kolonnen skal oppdateres
        /// </summary>
        /// <param name="context">konteksten</param>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // The path is appended with no separator, so the configured base value must end with
            // its own slash; if the setting is absent, the null concatenates to the bare relative
            // path and new Uri throws.
            string strApiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Felles/Departementer";

            Log.Debug($"Trigger() start - kaller: {strApiUrl}");
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // GetStringAsync throws on a non-success status code, so Trigger ends with an
                // exception before any row is added.
                string result = await httpClient.GetStringAsync(new Uri(strApiUrl));

                // The body must be a top-level JSON array; an object or malformed text makes
                // JArray.Parse throw.
                var listObjects = JArray.Parse(result);
                foreach (var objItem in listObjects)
                {
                    var row = AddRow(GarmezoPersonDepartementerOutput.Departement, context);
                    // When AddRow returns null, nothing is written for that element and the loop
                    // moves on.
                    if (row != null)
                    {
                        // Every element needs depKode, depNavn and passiv keys, because the
                        // indexer returns null for a missing key and ToString on it throws.
                        SetOutputValue(GarmezoPersonDepartementerOutput.DepKode, objItem["depKode"].ToString(), context, row);
                        SetOutputValue(GarmezoPersonDepartementerOutput.DepNavn, objItem["depNavn"].ToString(), context, row);
                        SetOutputValue(GarmezoPersonDepartementerOutput.Passiv, objItem["passiv"].ToString(), context, row);
                        row.SetInitialState(context.Model);
                    }
                }
                // Count is the number of array elements, including any skipped because AddRow
                // returned null, so it can exceed the number of rows actually added.
                Log.Debug($"Trigger() slutt - Count: {listObjects.Count.ToString()}");
            }
        }
    }

    /// <summary>
    /// Preutfyllinger - Felles.Departementer.II
    /// </summary>
    public class GarmezoPersonDepartementerPropertyGridObject : PropertyGridObjectBase<GarmezoPersonDepartementerPrefill>
    {
        /// <summary>
        /// Felter som skal preutfylles
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonDepartementerOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonDepartementerOutput>> OutputFields
        {
            // Both accessors forward to the PrefillIntegration instance held by the base class, so
            // the grid object keeps no list of its own.
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }

    /// <summary>
    /// Felter for "Garmezo.Person.Departementer"
    /// </summary>
    public enum GarmezoPersonDepartementerOutput
    {
        /// <summary>
        /// The second argument repeats the member name; "liste" marks the member Trigger passes to
        /// AddRow, and the "tekst" members below are the columns written into each row through
        /// SetOutputValue.
        /// </summary>
        [OutputField("Departementer", "Departement", "Departementer", "liste")]
        Departement,

        [OutputField("Departementkode", "DepKode", "Departement", "tekst")]
        DepKode,

        [OutputField("Departementnavn", "DepNavn", "Departement", "tekst")]
        DepNavn,

        [OutputField("Passivt departement", "Passiv", "Departement", "tekst")]
        Passiv,
    }
}
