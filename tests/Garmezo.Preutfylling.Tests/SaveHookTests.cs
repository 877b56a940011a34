using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garmezo.Preutfylling.Example;
using Xunit;

namespace Garmezo.Preutfylling.Tests
{
    [Collection("Servers")]
    public class SaveHookTests
    {
        private readonly Servers _servers;
        private readonly string _status;

        public SaveHookTests(Servers servers)
        {
            _servers = servers;
            // The folder is created up front so the file counts work even before anything has been
            // posted.
            _status = Path.Combine(servers.Data, "sharepoint", "status");
            Directory.CreateDirectory(_status);
        }

        private static readonly Dictionary<string, string> Fields = new Dictionary<string, string> { { "KandidatId", "K123" }, { "GlobalPersonId", "G456" } };

        [Fact]
        public void NewInstance_ReportsPåbegyntWithTheIssuedToken()
        {
            var before = Directory.GetFiles(_status, "*.json").Length;

            Program.Save("Kandidatskjema", Fields, true);

            var posted = Path.Combine(_status, (before + 1) + ".json");
            var status = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(posted));
            Assert.Equal("Kandidatskjema", (string)status["formId"]);
            Assert.Equal("K123", (string)status["kandidatId"]);
            Assert.Equal("G456", (string)status["globalPersonId"]);
            Assert.Equal("Påbegynt", (string)status["status"]);
            // The header file must carry the most recently issued token.
            Assert.Equal("Bearer " + _servers.Api.IssuedTokens.Last(), File.ReadAllText(posted + ".auth"));
        }

        [Fact]
        public void ExistingInstanceOrUnlistedForm_ReportsNothing()
        {
            // All files are counted, including .auth files, so any post at all would change the
            // total.
            var before = Directory.GetFiles(_status).Length;

            // The false flag marks an existing instance, and the unlisted form name tests the
            // other skip rule.
            Program.Save("Kandidatskjema", Fields, false);
            Program.Save("Annetskjema", Fields, true);

            Assert.Equal(before, Directory.GetFiles(_status).Length);
        }
    }
}
