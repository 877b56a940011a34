using System;
using System.Collections.Generic;
using System.IO;
using Garmezo.Preutfylling.Example;
using Xunit;

namespace Garmezo.Preutfylling.Tests
{
    /// <summary>Debian's aiosmtpd as the mail server, the certificate made with openssl, the SharePoint site's list folder.</summary>
    public class ActionServers : IDisposable
    {
        public ActionServers()
        {
            // Python's -u keeps the mail server's output unbuffered, so each message it prints can
            // be read by WaitForOutput while the test waits.
            Mail = new LocalServer("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:25", 25);
            // Makes a one-day self-signed certificate with an unencrypted key, then packs it as
            // PKCS#12 with the legacy algorithms. The output lands in the working directory as
            // garmezo-test.pfx. Only the first command's stderr is silenced.
            LocalServer.Run("/bin/sh", "-c \"openssl req -x509 -newkey rsa:2048 -nodes -keyout cert.key -out cert.pem -days 1 -subj /CN=garmezo 2>/dev/null"
                + " && openssl pkcs12 -export -legacy -inkey cert.key -in cert.pem -out garmezo-test.pfx -passout pass:garmezo\"");
            // The missing-list test expects the folder URL /teams/valgportaltest/Shared
            // Documents/Finnesikke, so the site folder follows that host and path. The default
            // list folder has to exist before an archive runs.
            Directory.CreateDirectory(Path.Combine(Site, "Shared Documents", "Tjenestekatalog"));
        }

        public LocalServer Mail { get; }
        public string Site { get; } = Path.GetFullPath(Path.Combine("sharepoint", "intranet.example", "teams", "valgportaltest"));

        public void Dispose()
        {
            Mail.Dispose();
            Directory.Delete(Path.GetFullPath("sharepoint"), true);
        }
    }

    /// <summary>
    /// Tests in the one xunit collection share its fixture and never run in parallel with each
    /// other.
    /// </summary>
    [Collection("Servers")]
    public class ActionTests : IClassFixture<ActionServers>
    {
        private readonly Servers _servers;
        private readonly ActionServers _actionServers;

        public ActionTests(Servers servers, ActionServers actionServers)
        {
            _servers = servers;
            _actionServers = actionServers;
        }

        /// <summary>
        /// Example: template Kandidatskjema with reference KS-1001 becomes the file base
        /// kandidatskjema_ks-1001. With Shortname Vestland and Initialer ABC, the default folder is
        /// vestland/abc.
        /// </summary>
        private static string Form(string fields)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Skjema><eDocumentTemplateName>Kandidatskjema</eDocumentTemplateName>"
                + "<ReferenceNumber>KS-1001</ReferenceNumber><Shortname>Vestland</Shortname><Initialer>ABC</Initialer>" + fields + "</Skjema>");
            return file;
        }

        private string PostToNpos(string fields, string folder)
        {
            Directory.CreateDirectory(Path.Combine(_servers.Data, "npos", "skjema"));
            var result = Program.RunAction("DbAction", Form(fields), null, new string[0], "KS-1001",
                new Dictionary<string, string> { { "Url", "http://127.0.0.1:18087/npos/" + folder } });
            Assert.True(result.Succeeded, result.Message);
            return File.ReadAllText(Path.Combine(_servers.Data, "npos", "skjema", "KS-1001.xml"));
        }

        [Fact]
        public void DbAction_PostsTheFormXmlToItsUrl()
        {
            Assert.Contains("<GlobalPersonId>G456</GlobalPersonId>", PostToNpos("<GlobalPersonId>G456</GlobalPersonId>", "skjema"));
        }

        [Fact]
        public void DbAction_TestIdReplacesGlobalPersonId_AndAFailedAnswerFails()
        {
            // A TestId of G999 replaces the value G456 of GlobalPersonId in what is posted.
            Assert.Contains("<GlobalPersonId>G999</GlobalPersonId>", PostToNpos("<GlobalPersonId>G456</GlobalPersonId><TestId>G999</TestId>", "skjema"));

            // No folder exists for finnesikke, so the API answers Not Found. The action fails with
            // its fixed text plus that status.
            var result = Program.RunAction("DbAction", Form(""), null, new string[0], "KS-1001",
                new Dictionary<string, string> { { "Url", "http://127.0.0.1:18087/npos/finnesikke" } });
            Assert.False(result.Succeeded);
            Assert.Equal("Noe gikk galt - Ingen respons fra API - Not Found", result.Message);
        }

        private eDocument.Core.Actions.Result Archive(string fields, Dictionary<string, string> properties)
        {
            var pdf = Path.GetTempFileName();
            File.WriteAllText(pdf, "%PDF-1.4 skjema");
            // A fixed name in the temp folder, because the stored attachment takes it as its
            // suffix: cv.txt becomes kandidatskjema_ks-1001_cv.txt.
            var attachment = Path.Combine(Path.GetTempPath(), "cv.txt");
            File.WriteAllText(attachment, "vedlegg");
            return Program.RunAction("LagreTilSharePointOnline", Form(fields), pdf, new[] { attachment }, "KS-1001", properties);
        }

        [Fact]
        public void LagreTilSharePointOnline_StoresPdfAndAttachmentsInTheFolderFromPlaceholders()
        {
            var result = Archive("", new Dictionary<string, string>());

            Assert.True(result.Succeeded, result.Message);
            var folder = Path.Combine(_actionServers.Site, "Shared Documents", "Tjenestekatalog", "vestland", "abc");
            Assert.Equal("%PDF-1.4 skjema", File.ReadAllText(Path.Combine(folder, "kandidatskjema_ks-1001.pdf")));
            Assert.Equal("vedlegg", File.ReadAllText(Path.Combine(folder, "kandidatskjema_ks-1001_cv.txt")));
        }

        [Fact]
        public void LagreTilSharePointOnline_TakesTheFolderFromTwoDropdowns()
        {
            // Placeholders take the selectedOption attribute, not the element text. Fylke gives
            // Vestland, not "Vestland fylke", and the case is kept, unlike the lowercased default
            // folder.
            var result = Archive("<Fylke selectedOption=\"Vestland\">Vestland fylke</Fylke><Parti selectedOption=\"Partiet\">Partiet</Parti>",
                new Dictionary<string, string> { { "Path", "{Fylke}/{Parti}" } });

            Assert.True(result.Succeeded, result.Message);
            Assert.True(File.Exists(Path.Combine(_actionServers.Site, "Shared Documents", "Tjenestekatalog", "Vestland", "Partiet", "kandidatskjema_ks-1001.pdf")));
        }

        [Fact]
        public void LagreTilSharePointOnline_MailsItsFailures()
        {
            // An unknown placeholder fails before anything is stored. The mail carries the
            // unresolved value.
            var parsing = Archive("", new Dictionary<string, string> { { "Path", "{Ukjent}/{Initialer}" } });
            Assert.False(parsing.Succeeded);
            Assert.StartsWith("Skjema ikke lagret i SharePointOnline - Parsing feilet!", parsing.Message);
            Assert.Contains("Value: {Ukjent}", _actionServers.Mail.WaitForOutput("Value: {Ukjent}"));

            // The list folder does not exist, so the stub's check fails with File Not Found for
            // its server-relative URL. The mailed copy is attached as test.pdf.
            var missingList = Archive("", new Dictionary<string, string> { { "Listname", "Finnesikke" } });
            Assert.False(missingList.Succeeded);
            Assert.Equal("Skjema kandidatskjema_ks-1001.pdf ikke lagret i SharePointOnline : File Not Found: /teams/valgportaltest/Shared Documents/Finnesikke", missingList.Message);
            Assert.Contains("filename=test.pdf", _actionServers.Mail.WaitForOutput("Shared Documents/Finnesikke"));
        }
    }
}
