/*
 * Fetches a JSON array from a web API and adds one row per element to the Yrketype list field,
 * with a code column and a name column. Trigger appends a fixed path to the EposApiBaseUrl
 * setting, downloads with an HttpClient scoped to the call, and parses the body with JArray.Parse.
 * For each non-null row from AddRow it writes YrkeTypeKode and YrkeTypeNavn, then calls
 * SetInitialState. The property grid class lets the designer edit the prefill's OutputFields, and
 * the enum supplies the identifiers and their OutputField metadata.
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
    /// Preutfyllinger - Felles.Yrketyper.I
    /// </summary>
    [Serializable, CustomField("Garmezo_Felles_Yrketyper", typeof(GarmezoPersonYrketyperPropertyGridObject))]
    public class GarmezoPersonYrketyperPrefill : NoInputPrefillIntegrationBase<GarmezoPersonYrketyperOutput>
    {
        /// <summary>
        /// Log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonYrketyperPrefill>();

        /// <summary>
        /// Når kolonnen skal oppdateres
        /// </summary>
        /// <param name="context">konteksten</param>
        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // The configured base needs its trailing slash, since the path is appended as is; an
            // absent setting leaves a relative string that new Uri rejects.
            string strApiUrl = WebConfigurationManager.AppSettings["EposApiBaseUrl"] + "SkjemaData/Felles/Yrketyper";

            Log.Debug($"Trigger() start - kaller: {strApiUrl}");
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                // GetStringAsync throws on a non-success status, ending Trigger before any row is
                // created.
                string result = await httpClient.GetStringAsync(new Uri(strApiUrl));

                // The response must be a top-level JSON array, or JArray.Parse throws.
                var listObjects = JArray.Parse(result);
                foreach (var objItem in listObjects)
                {
                    var row = AddRow(GarmezoPersonYrketyperOutput.Yrketype, context);
                    // A null row from AddRow means that element is skipped and nothing is written
                    // for it.
                    if (row != null)
                    {
                        // The keys differ from the field names: yrketypekode fills YrkeTypeKode
                        // and yrketype fills YrkeTypeNavn. Either key missing gives null, and
                        // ToString then throws.
                        SetOutputValue(GarmezoPersonYrketyperOutput.YrkeTypeKode, objItem["yrketypekode"].ToString(), context, row);
                        SetOutputValue(GarmezoPersonYrketyperOutput.YrkeTypeNavn, objItem["yrketype"].ToString(), context, row);
                        row.SetInitialState(context.Model);
                    }
                }
                // This counts all parsed elements, including any skipped for a null row, so it can
                // be higher than the rows added.
                Log.Debug($"Trigger() slutt - Count: {listObjects.Count.ToString()}");
            }
        }
    }

    /// <summary>
    /// Preutfyllinger - Felles.Yrketyper.II
    /// </summary>
    public class GarmezoPersonYrketyperPropertyGridObject : PropertyGridObjectBase<GarmezoPersonYrketyperPrefill>
    {
        /// <summary>
        /// Felter som skal preutfylles
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonYrketyperOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonYrketyperOutput>> OutputFields
        {
            // Both accessors forward to the PrefillIntegration instance, so the grid object stores
            // no field list of its own.
            get => PrefillIntegration.OutputFields;
            set => PrefillIntegration.OutputFields = value;
        }
    }

    /// <summary>
    /// Felter for "Garmezo.Person.Yrketyper"
    /// </summary>
    public enum GarmezoPersonYrketyperOutput
    {
        /// <summary>
        /// "liste" marks the member passed to AddRow, and "tekst" marks the two per-row columns;
        /// the second argument repeats the member name.
        /// </summary>
        [OutputField("Yrketyper", "Yrketype", "Yrketyper", "liste")]
        Yrketype,

        [OutputField("Yrketypekode", "YrkeTypeKode", "Yrketyper", "tekst")]
        YrkeTypeKode,

        [OutputField("Yrketypenavn", "YrkeTypeNavn", "Yrketyper", "tekst")]
        YrkeTypeNavn
    }
}
