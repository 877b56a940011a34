/*
 * Fetches the biography lookup lists from the NPOS service and keeps each list in the process-wide
 * memory cache. One GET of the hjelpelister action returns a single JSON object.
 * HentOgCacheNposBiografiHjelplister splits that object into seventeen named arrays and stores
 * each array under its own key with no expiry. Each list getter checks the cache for its key, runs
 * that fetch on a miss, and returns a freshly parsed copy of the cached list.
 * GetNposBiografiHjelplister passes the whole response to the context's GetData under a separate
 * key. All HTTP calls go through one shared static HttpClient.
 */
using Common.Logging;
using System;
using System.Diagnostics;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using eDocument.Controls;

namespace Garmezo.Preutfylling.NPOS
{
    [Serializable]
    public class BiografiHjelper
    {
        [NonSerialized] private static readonly ILog Log = LogManager.GetLogger<BiografiHjelper>();

        /// <summary>
        /// Each of these strings is a key in MemoryCache.Default, which one process shares. Every
        /// instance therefore reads and writes the same entries, whichever instance filled them.
        /// _cacheKey is used only with the context's GetData, never with this cache.
        /// </summary>
        [NonSerialized] private string _cacheKey = "BiografiHjelpLister";
        [NonSerialized] private string _kommunestillingstyper = "Kommunestillingstyper";
        [NonSerialized] private string _offentligvervtyper = "Offentligvervtyper";
        [NonSerialized] private string _fylkekommunePerioder = "FylkekommunePerioder";
        [NonSerialized] private string _kommuneInstitusjoner = "KommuneInstitusjoner";
        [NonSerialized] private string _fylkeInstitusjoner = "FylkeInstitusjoner";
        [NonSerialized] private string _kommuner = "Kommuner";
        [NonSerialized] private string _partier = "Partier";
        [NonSerialized] private string _offentligvervnivaaer = "Offentligvervnivaaer";
        [NonSerialized] private string _fylkestillingstyper = "Fylkestillingstyper";
        [NonSerialized] private string _organisasjonsnivaaer = "Organisasjonsnivaaer";
        [NonSerialized] private string _styrevervtyper = "Styrevervtyper";
        [NonSerialized] private string _familietyper = "Familietyper";
        [NonSerialized] private string _fylkeRegioner = "FylkeRegioner";
        [NonSerialized] private string _partinivaaer = "Partinivaaer";
        [NonSerialized] private string _litteraturbidragtyper = "Litteraturbidragtyper";
        [NonSerialized] private string _stillingtyper = "Stillingtyper";
        [NonSerialized] private string _utdannelsestyper = "Utdannelsestyper";

        /// <summary>
        /// MemoryCache.Default is a single cache per process, so entries added here outlive this
        /// object.
        /// </summary>
        [NonSerialized] private ObjectCache _cache = MemoryCache.Default;
        private string _jsonSerialized = string.Empty;

        /// <summary>
        /// All instances share this one client and reuse it for every request. Its two default
        /// headers are sent on each call made through it.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient()
        {
            DefaultRequestHeaders =
            {
                { "X-Requested-By", "eDocument" },
                { "User-Agent",
                    "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36" }
            }
        };

        /// <summary>
        /// With infinite absolute expiration, an entry stays until the cache itself evicts or
        /// removes it. Nothing in this class refreshes a list.
        /// </summary>
        [NonSerialized]
        private CacheItemPolicy _cacheItemPolicy = new CacheItemPolicy
            {
                AbsoluteExpiration = ObjectCache.InfiniteAbsoluteExpiration,
            };
        
        /// <summary>
        /// Henter Biografi hjelpe dataset for properties som er rene tabeller. Disse endrer seg ikke ofte og bør derfor cache'es.
        /// </summary>
        public async Task<JObject> GetNposBiografiHjelplister(PrefillIntegrationContext context)
        {
            // The factory calls the same hjelpelister endpoint as
            // HentOgCacheNposBiografiHjelplister. Here the whole response object goes to the
            // context under _cacheKey and not into the per-list entries, so the two caches are
            // filled separately.
            return await context.GetData<Task<JObject>>(_cacheKey, () => InvokeNposHjelplisterApi("Biografi/hjelpelister"));
        }
        
        /// <summary>
        /// Every list getter below follows this pattern: a hit returns at once, while a miss
        /// fetches all seventeen lists and then reads its own key again. Serializing the cached
        /// value and parsing it back gives each caller a new JToken, so changes a caller makes do
        /// not reach the cached list.
        /// </summary>
        public async Task<JToken> GetKommunestillingsTyper()
        {
            if (_cache.Contains(_kommunestillingstyper))
                return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_kommunestillingstyper)));

            // A miss reloads every list, not only this one. Entries already present keep their
            // values, because MemoryCache.Add does not replace an existing key.
            await HentOgCacheNposBiografiHjelplister();
            
            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_kommunestillingstyper)));
        }

        public async Task<JToken> GetOffentligvervTyper()
        {
            if (_cache.Contains(_offentligvervtyper))
                return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_offentligvervtyper)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_offentligvervtyper)));
        }

        public async Task<JToken> GetFylkekommunePerioder()
        {
            if (_cache.Contains(_fylkekommunePerioder))
                return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_fylkekommunePerioder)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_fylkekommunePerioder)));
        }

        public async Task<JToken> GetKommuneInstitusjoner()
        {
            if (_cache.Contains(_kommuneInstitusjoner))
                return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_kommuneInstitusjoner)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_kommuneInstitusjoner)));
        }

        public async Task<JToken> GetFylkeInstitusjoner()
        {
            if (_cache.Contains(_fylkeInstitusjoner))
                return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_fylkeInstitusjoner)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_fylkeInstitusjoner)));
        }

        public async Task<JToken> GetKommuner()
        {
            if (_cache.Contains(_kommuner))
                return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_kommuner)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_kommuner)));
        }

        public async Task<JToken> GetPartier()
        {
            if (_cache.Contains(_partier))
                return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_partier)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_partier)));
        }

        public async Task<JToken> GetOffentligvervNivaaer()
        {
            if (_cache.Contains(_offentligvervnivaaer)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_offentligvervnivaaer)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_offentligvervnivaaer)));
        }

        public async Task<JToken> GetFylkestillingsTyper()
        {
            if (_cache.Contains(_fylkestillingstyper)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_fylkestillingstyper)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_fylkestillingstyper)));
        }

        public async Task<JToken> GetOrganisasjonsNivaaer()
        {
            if (_cache.Contains(_organisasjonsnivaaer)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_organisasjonsnivaaer)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_organisasjonsnivaaer)));
        }

        public async Task<JToken> GetStyrevervTyper()
        {
            if (_cache.Contains(_styrevervtyper)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_styrevervtyper)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_styrevervtyper)));
        }

        public async Task<JToken> GetFamilieTyper()
        {
            if (_cache.Contains(_familietyper)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_familietyper)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_familietyper)));
        }

        public async Task<JToken> GetFylkeRegioner()
        {
            if (_cache.Contains(_fylkeRegioner)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_fylkeRegioner)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_fylkeRegioner)));
        }

        public async Task<JToken> GetPartiNivaaer()
        {
            if (_cache.Contains(_partinivaaer)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_partinivaaer)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_partinivaaer)));
        }

        public async Task<JToken> GetLitteraturBidragTyper()
        {
            if (_cache.Contains(_litteraturbidragtyper)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_litteraturbidragtyper)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_litteraturbidragtyper)));
        }

        public async Task<JToken> GetStillingTyper()
        {
            if (_cache.Contains(_stillingtyper)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_stillingtyper)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_stillingtyper)));
        }

        public async Task<JToken> GetUtdannelsesTyper()
        {
            if (_cache.Contains(_utdannelsestyper)) return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_utdannelsestyper)));

            await HentOgCacheNposBiografiHjelplister();

            return JToken.Parse(JsonConvert.SerializeObject(_cache.Get(_utdannelsestyper)));
        }

        /// <summary>
        /// Fetches the single hjelpelister response and stores each of its seventeen arrays under
        /// its own cache key. Every list getter calls it on a miss.
        /// </summary>
        public async Task HentOgCacheNposBiografiHjelplister()
        {
            var responseObj = await InvokeNposHjelplisterApi("Biografi/hjelpelister");
            // GetValue matches property names exactly, so the JSON casing must agree with these
            // literals; for example fylkeKommunePerioder is read here and stored under
            // FylkekommunePerioder. Children is called on whatever GetValue returns, so each
            // property must be present. The ?. only covers a null response object.
            var kommunestillingstyper = responseObj?.GetValue("kommunestillingstyper").Children();
            var offentligvervtyper = responseObj?.GetValue("offentligvervtyper").Children();
            var fylkeKommunePerioder = responseObj?.GetValue("fylkeKommunePerioder").Children();
            var kommuneInstitusjoner = responseObj?.GetValue("kommuneInstitusjoner").Children();
            var fylkeInstitusjoner = responseObj?.GetValue("fylkeInstitusjoner").Children();
            var kommuner = responseObj?.GetValue("kommuner").Children();
            var partier = responseObj?.GetValue("partier").Children();
            var offentligvervnivaaer = responseObj?.GetValue("offentligvervnivaaer").Children();
            var fylkestillingstyper = responseObj?.GetValue("fylkestillingstyper").Children();
            var organisasjonsnivaaer = responseObj?.GetValue("organisasjonsnivaaer").Children();
            var styrevervtyper = responseObj?.GetValue("styrevervtyper").Children();
            var familietyper = responseObj?.GetValue("familietyper").Children();
            var fylkeregioner = responseObj?.GetValue("fylkeRegioner").Children();
            var partinivaaer = responseObj?.GetValue("partinivaaer").Children();
            var litteraturbidragtyper = responseObj?.GetValue("litteraturbidragtyper").Children();
            var stillingtyper = responseObj?.GetValue("stillingtyper").Children();
            var utdannelsestyper = responseObj?.GetValue("utdannelsestyper").Children();

            // When the key already exists, MemoryCache.Add returns false and keeps the old value,
            // so if two callers both missed, the list stored first stays. The stored value is the
            // child sequence of the response property, not a serialized copy.
            _cache.Add(_kommunestillingstyper, kommunestillingstyper, _cacheItemPolicy);
            _cache.Add(_offentligvervtyper, offentligvervtyper, _cacheItemPolicy);
            _cache.Add(_fylkekommunePerioder, fylkeKommunePerioder, _cacheItemPolicy);
            _cache.Add(_kommuneInstitusjoner, kommuneInstitusjoner, _cacheItemPolicy);
            _cache.Add(_fylkeInstitusjoner, fylkeInstitusjoner, _cacheItemPolicy);
            _cache.Add(_kommuner, kommuner, _cacheItemPolicy);
            _cache.Add(_partier, partier, _cacheItemPolicy);
            _cache.Add(_offentligvervnivaaer, offentligvervnivaaer, _cacheItemPolicy);
            _cache.Add(_fylkestillingstyper, fylkestillingstyper, _cacheItemPolicy);
            _cache.Add(_organisasjonsnivaaer, organisasjonsnivaaer, _cacheItemPolicy);
            _cache.Add(_styrevervtyper, styrevervtyper, _cacheItemPolicy);
            _cache.Add(_familietyper, familietyper, _cacheItemPolicy);
            _cache.Add(_fylkeRegioner, fylkeregioner, _cacheItemPolicy);
            _cache.Add(_partinivaaer, partinivaaer, _cacheItemPolicy);
            _cache.Add(_litteraturbidragtyper, litteraturbidragtyper, _cacheItemPolicy);
            _cache.Add(_stillingtyper, stillingtyper, _cacheItemPolicy);
            _cache.Add(_utdannelsestyper, utdannelsestyper, _cacheItemPolicy);
        }

        /// <summary>
        /// Sends a GET for the given action and returns the parsed JSON object. It never returns
        /// null, since every failure throws.
        /// </summary>
        private async Task<JObject> InvokeNposHjelplisterApi(string action)
        {
            // The action is appended by plain concatenation, so the configured base must end with
            // its path separator. When the setting is missing, the string is just the action, and
            // the Uri constructor below throws because that string is not absolute.
            var apiUrl = ConfigurationManager.AppSettings["NposApiBaseUrl"] + action;

            try
            {
                Log.Debug($"Kaller: {apiUrl}");
                var stopwatch = Stopwatch.StartNew();

                // GetStringAsync throws for a non-success status code, which lands in the catch
                // below.
                string response = await _httpClient.GetStringAsync(new Uri(apiUrl));

                // The stopwatch stops before parsing, so the logged time covers only the HTTP
                // round trip.
                stopwatch.Stop();

                // Throws when the body is not a JSON object, for example when it is a top-level
                // array.
                JObject responseObj = JObject.Parse(response);

                // The compact text is built only when debug logging is on. Only the first 500
                // characters are logged: a 1200-character body logs 500 characters followed by
                // "...", and a 200-character body logs in full, still followed by "...".
                if (Log.IsDebugEnabled)
                {
                    var responseText = responseObj.ToString(Formatting.None);
                    Log.Debug($"Response for {apiUrl}: {responseText.Substring(0, Math.Min(responseText.Length, 500))}...");
                }

                Log.Debug($"[PE] PerformanceEvent NPOS {action} took {stopwatch.Elapsed.TotalSeconds:F3} seconds.");

                return responseObj;
            }
            catch (Exception ex)
            {
                // Only the message is logged. The bare throw rethrows the same exception with its
                // stack intact, so callers see the original error.
                Log.Error($"Request {apiUrl} resulted in error: {ex.Message}");
                throw;
            }
        }
    }
}
