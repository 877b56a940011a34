/*
 * Fills single fields of the form with the person's personalia from the
 * SkjemaData/Person/Personalia endpoint of the Epos API. Unlike the list prefills, it adds no
 * rows: only the first element of the returned JSON array is read, and its 26 properties go
 * straight to output fields. Initials come from the Garmezo_test_initialer setting or, when it is
 * empty, from Helper.EnsureNameWithoutDomain. The property grid object lets a designer choose the
 * fields by editing the prefill's OutputFields list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument;
using eDocument.Controls;
using eDocument.Core;
using eDocument.Core.Extensions;
using eDocument.Integration.Prefill;
using eDocument.Services;
using eDocument.Services.Addin;
using eDocument.Services.Addin.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Common.Logging;

namespace Garmezo.Preutfylling.Person
{
    [Serializable]
    [CustomFieldAttribute("Garmezo_Hent_Person_Personalia", typeof(GarmezoPersonPersonaliaPropertyGridObject))]
    public class GarmezoPersonPersonaliaPrefill : NoInputPrefillIntegrationBase<GarmezoPersonPersonaliaOutput>
    {
        /// <summary>
        /// One logger is shared by all instances of this prefill.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<GarmezoPersonPersonaliaPrefill>();

        public override async Task Trigger(PrefillIntegrationContext context)
        {
            // A non-empty test setting fixes the person; otherwise the initials are taken from the
            // context.
            string initials = WebConfigurationManager.AppSettings["Garmezo_test_initialer"];
            if (String.IsNullOrEmpty(initials))
            {
                initials = Helper.EnsureNameWithoutDomain(initials, context);
            }
            // EposApiBaseUrl must end with a slash, because the path is appended directly.
            string apiUrl =
                WebConfigurationManager.AppSettings["EposApiBaseUrl"] +
                "SkjemaData/Person/Personalia/" + initials;

            Log.Debug("Trigger() start - kaller: " + apiUrl);
            // The client is created per call and disposed once every field has been set.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                // A non-success status throws HttpRequestException, and no field is changed.
                string response = await httpClient.GetStringAsync(new Uri(apiUrl));

                // The API returns an array even for one person, so the body is parsed as a JArray;
                // a JSON object would throw.
                JArray listObjects = JArray.Parse(response);


                // Only the first element counts: an empty array sets no fields, and extra elements
                // are ignored.
                var obj = listObjects.FirstOrDefault();
                if (obj != null)
                {

                    // The overload without a row writes the form's single fields. Every key must
                    // exist, or ToString throws partway through, leaving the fields already set in
                    // place; a JSON null value gives an empty string.
                    SetOutputValue(GarmezoPersonPersonaliaOutput.NsdPersonId, obj["nsdPersonId"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.PersonId, obj["personId"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.FulltFornavn , obj["fulltfornavn"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.Fornavn, obj["fornavn"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.Etternavn, obj["etternavn"].ToString(), context);
                    // The key fødselsdato contains a non-ASCII letter and must match the JSON
                    // property name exactly, since lookup is case- and character-sensitive.
                    SetOutputValue(GarmezoPersonPersonaliaOutput.FodselsDato, obj["fødselsdato"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.YrkeKode, obj["yrkekode"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.Yrke, obj["yrke"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.Stilling, obj["stilling"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.HjemKommuneKode, obj["hjemkommuneKode"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.HjemKommune, obj["hjemkommune"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.Adresse, obj["adresse"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.PostNr, obj["postnr"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.PostSted, obj["poststed"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.TlfPrivat, obj["tlfPrivat"].ToString(), context);
                    // The Hemmelig and Ikkepubliser values are copied as text, like every other
                    // value; nothing here hides or filters the phone numbers they sit beside.
                    SetOutputValue(GarmezoPersonPersonaliaOutput.TlfPrivHemmelig, obj["tlfPrivHemmelig"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.TlfPrivIkkepubliser, obj["tlfPrivIkkepubliser"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.TlfArbeid, obj["tlfArbeid"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.TlfArbHemmelig, obj["tlfArbHemmelig"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.TlfArbIkkepubliser, obj["tlfArbIkkepubliser"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.Mobiltlf, obj["mobiltlf"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.MobiltlfHemmelig, obj["mobiltlfHemmelig"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.MobiltlfIkkepubliser, obj["mobiltlfIkkepubliser"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.EpostPrivat, obj["epostPrivat"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.EpostPrivatOffentlig, obj["epostPrivatOffentlig"].ToString(), context);
                    SetOutputValue(GarmezoPersonPersonaliaOutput.EpostArbeid, obj["epostArbeid"].ToString(), context);

                }
                // Logs the length of the whole array, even though at most one element was used.
                Log.Debug("Trigger() slutt - Count: " + listObjects.Count.ToString());
            }

        }

    }

    /// <summary>
    /// Design-time wrapper; OutputFields passes straight through to the prefill's list.
    /// </summary>
    public class GarmezoPersonPersonaliaPropertyGridObject : PropertyGridObjectBase<GarmezoPersonPersonaliaPrefill>
    {
        public GarmezoPersonPersonaliaPropertyGridObject()
            : base()
        {
        }


        /// <summary>
        /// Shown under Garmezo and edited with OutputFieldEditor for the Personalia output enum.
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonPersonaliaOutput>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<eDocument.Controls.PrefillIntegrationOutputField<GarmezoPersonPersonaliaOutput>> OutputFields
        {
            get { return PrefillIntegration.OutputFields; }
            set { PrefillIntegration.OutputFields = value;}
        }
    }

}
