/*
 * Base class for prefill integrations that read JSON about a user from the NPOS REST API. Each
 * protected Get method passes a fixed prefix plus the user id to context.GetData as a key, along
 * with a factory that calls InvokeNposApi. InvokeNposApi builds the request URL from the
 * NposApiBaseUrl app setting, the action path and the user id. It fetches the body with
 * HttpClient, parses it into a JObject and logs any error before rethrowing it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Configuration;
using eDocument.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Common.Logging;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    public abstract class NposPrefill<TInputEnum, TOutputEnum> : MultipleInputPrefillIntegrationBase<TInputEnum, TOutputEnum>
        where TInputEnum : struct
        where TOutputEnum : struct
    {
        /// <summary>
        /// The key and the path both include the id type, so type "T" and user "7" give key
        /// "Personalia_T_7" and action "Personalia/T".
        /// </summary>
        protected async Task<JObject> GetNposPersonalia(PrefillIntegrationContext context, string userId, string innloggetBrukerIdType)
        {
            return await context.GetData("Personalia_" + innloggetBrukerIdType + "_" + userId, 
                () => InvokeNposApi(userId, "Personalia/" + innloggetBrukerIdType));
        }

        protected async Task<JObject> GetNposVervInteresser(PrefillIntegrationContext context, string userId)
        {
            return await context.GetData("VervInteresser_" + userId,
                () => InvokeNposApi(userId, "VervInteresser"));
        }

        /// <summary>
        /// Key "Biografi_" plus the user id; used by derived classes such as the annenAktivitet
        /// list prefill.
        /// </summary>
        protected async Task<JObject> GetNposBiografi(PrefillIntegrationContext context, string userId)
        {
            return await context.GetData("Biografi_" + userId,
                () => InvokeNposApi(userId, "Biografi"));
        }

        /// <summary>
        /// The key prefix "BiografiHjelpLister_" and the action path "Biografi/hjelpelister" differ
        /// from the Biografi call, so the two results are stored under separate keys.
        /// </summary>
        protected async Task<JObject> GetNposBiografiHjelplister(PrefillIntegrationContext context, string userId)
        {
            return await context.GetData("BiografiHjelpLister_" + userId,
                () => InvokeNposApi(userId, "Biografi/hjelpelister"));
        }

        private static async Task<JObject> InvokeNposApi(string userId, string action)
        {
            // The setting is joined with the action and id with nothing inserted between them, so
            // base "B" with action "Biografi" and user "42" gives "BBiografi/42"; the base setting
            // must end with its own separator.
            var apiUrl = WebConfigurationManager.AppSettings["NposApiBaseUrl"] + action + "/" + userId;
            try
            {
                Log.Debug("Kaller: " + apiUrl);
                // A new client is created for each call and disposed when the request finishes.
                using (var httpClient = new HttpClient())
                {
                    var startTime = DateTime.Now;
                    httpClient.DefaultRequestHeaders.Add("X-Requested-By", "eDocument");
                    httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");

                    // GetStringAsync throws on a non-success status; the catch below logs that
                    // error and rethrows it.
                    var response = await httpClient.GetStringAsync(new Uri(apiUrl));
                    var elapsed = DateTime.Now - startTime;

                    // Parse throws if the body is not a JSON object, for example a top-level
                    // array, and the catch handles this the same way.
                    var responseObj = JObject.Parse(response);

                    // Checked first so the indented JSON is only formatted when debug logging is
                    // on.
                    if(Log.IsDebugEnabled)
                    {
                        Log.Debug("Response for " + apiUrl + ": \n" + responseObj.ToString(Formatting.Indented));
                    }

                    Log.Debug($"[PE] PerformanceEvent NPOS {action}/{userId} took {elapsed.TotalSeconds} seconds.");

                    return responseObj;
                }
            }
            catch(Exception ex)
            {
                // The bare throw keeps the original exception and stack, so the caller's await
                // sees the HTTP or parse error unchanged.
                Log.Error("Request " + apiUrl + " resulted in error: " + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Being static in a generic class, this field exists once for each combination of type
        /// arguments.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<NposPrefill<TInputEnum, TOutputEnum>>();
        private const string _cacheKeyList = "biografiHjelpLister";
        private string _cacheKey = string.Empty;
    }
}
