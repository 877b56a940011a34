/*
 * Stores a form's PDF and its attachments in a SharePoint document library, authenticating with an
 * app-only token obtained through a certificate. Execute first resolves the folder path and file
 * name: the path comes from two dropdown selections in the XML when possible, otherwise {Name}
 * placeholders are filled from a lowercased JSON copy of the XML that Execute keeps in _data and
 * Replacor reads, so _data must be set before any replacement runs. It then walks or creates the
 * folders under "Shared Documents/" plus Listname, uploads the PDF and each attachment with
 * overwrite on, and on any failure logs the error and emails the PDF to Mottaker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using eDocument.Core.Actions;
using eDocument.Core.Actions.Configuration;
using Newtonsoft.Json.Linq;

using System.Net.Mail;
using System.Net;
using System.IO;
using System.Xml;
using Microsoft.Identity.Client;
using Microsoft.SharePoint.Client;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Common.Logging;
using Garmezo.Preutfylling.Properties;

namespace Garmezo.Preutfylling
{
    [Action(typeof(XmlResponseItem),
           typeof(PdfResponseItem),
           typeof(AttachmentResponseItems))]
    public class LagreTilSharePointOnline : IAction
    {
        private static readonly ILog Log = LogManager.GetLogger<LagreTilSharePointOnline>();

        [ActionProperty(IsRequired = true, DefaultValue = "https://intranet.example/teams/valgportaltest", Caption = "Url til SharePointområde")]
        public string Url { get; set; }
        [ActionProperty(IsRequired = true, DefaultValue = "Tjenestekatalog", Caption = "Navn på SharePointliste")]
        public string Listname { get; set; }
        [ActionProperty(IsRequired = true, DefaultValue = "{eDocumentTemplateName}_{ReferenceNumber}.pdf", Caption = "FilenamePattern")]
        public string FilenamePattern { get; set; }
        /// <summary>
        /// Slash-separated folder segments; placeholders or two dropdown element names in braces
        /// are resolved at run time.
        /// </summary>
        [ActionProperty(IsRequired = true, DefaultValue = "{Shortname}/{Initialer}", Caption = "Mappesti")]
        public string Path { get; set; }
        [ActionProperty(IsRequired = true, DefaultValue = "mottaker@org.example", Caption = "Mottaker", Description = "Feilmeldinger sendes på epost til denne mottakeren.")]
        public string Mottaker { get; set; }

        /// <summary>
        /// Set at the start of each Execute and read by Replacor for every placeholder match.
        /// </summary>
        private string _data;
        public async Task<Result> Execute(IActionContext context)
        {
            string certificatePath = Settings.Default.certificatePath;
            string certificatePassword = Settings.Default.certificatePassword;
            string clientId = Settings.Default.clientId;
            string authority = Settings.Default.authority;

            var xmlResponseItem = context.GetResponseItem<XmlResponseItem>();
            var pdfResponseItem = context.GetResponseItem<PdfResponseItem>();
            var attResponseItem = context.GetResponseItem<AttachmentResponseItems>();

            var pdfBinary = pdfResponseItem.GetData(context);
            var xmlDocument = xmlResponseItem.GetData(context);
            var attachments = attResponseItem.GetData(context);

            // Lowercasing covers keys and values, so any value substituted into the path or file
            // name comes out lowercase, for example "ABC" becomes "abc".
            _data = JsonConvert.SerializeXmlNode(xmlDocument).ToLower();

            // Only braces holding letters and whitespace match, so "{ReferenceNumber}" is replaced
            // while "{Ref_1}" stays literal.
            var rx = new System.Text.RegularExpressions.Regex(@"([{][a-zA-Z \s]+[}])");

            try
            {
                // GetPathfromXML returns an empty string unless the path has exactly two segments
                // whose elements both carry a selectedOption attribute; then placeholder
                // replacement is used instead.
                var newPath = GetPathfromXML(Path, xmlDocument);
                if (newPath == string.Empty)
                    newPath = rx.Replace(Path, Replacor);


                // The resolved values overwrite the configured templates on this instance, and the
                // later upload steps and error messages read them from there.
                this.Path = newPath;
                this.FilenamePattern = rx.Replace(FilenamePattern, Replacor);

            }
            catch (Exception ex)
            {
                // A placeholder with no matching value throws from Replacor and ends here, before
                // any token is requested.
                SendEmail("Skjema ikke lagret i SharePointOnline - Parsing feilet! " + ex.Message, pdfBinary);

                return Result.Failed("Skjema ikke lagret i SharePointOnline - Parsing feilet! " + ex.Message);
            }

            try
            {
                #region auth

                Uri scopeUri = new Uri(this.Url);
                string scopeUrl = scopeUri.Scheme + "://" + scopeUri.Host;

                AuthenticationResult authResult;
                // The certificate is disposed once the token is acquired; only the access token is
                // used afterwards.
                using (var certificate = new X509Certificate2(certificatePath, certificatePassword))
                {
                    var confidentialClientApplication = ConfidentialClientApplicationBuilder
                        .Create(clientId)
                        .WithCertificate(certificate)
                        .WithAuthority(new Uri(authority), true)
                        .Build();

                    authResult = confidentialClientApplication.AcquireTokenForClient(new[] { scopeUrl + "/.default" }).ExecuteAsync().Result;
                }

                #endregion

                using (ClientContext clientContext = new ClientContext(this.Url))
                {
                    // Every request the client context sends gets the bearer token attached
                    // through this handler.
                    clientContext.ExecutingWebRequest += (sender, e) =>
                    {
                        e.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer " + authResult.AccessToken;
                    };
                    Web web = clientContext.Web;
                    clientContext.Load(web);
                    clientContext.ExecuteQuery();

                    var folderUrl = "Shared Documents/" + Listname;
                    Folder targetFolder = web.GetFolderByServerRelativeUrl(folderUrl);

                    clientContext.Load(targetFolder);
                    clientContext.ExecuteQuery();

                    // Empty segments are dropped, so "a//b" yields folders "a" then "b"; after the
                    // loop targetFolder points at the deepest folder, where the files go.
                    foreach (string myFolder in this.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        clientContext.Load(targetFolder);
                        clientContext.ExecuteQuery();

                        targetFolder = targetFolder.Folders.Add(myFolder);

                        clientContext.ExecuteQuery();

                        clientContext.Load(targetFolder, folder => folder.ServerRelativeUrl);
                        clientContext.ExecuteQuery();

                        Log.Debug("Folder structure created successfully. Target folder URL: " + targetFolder.ServerRelativeUrl);
                    }

                    FileCreationInformation newFile = new FileCreationInformation();
                    // An existing file with the same name in the target folder is replaced.
                    newFile.Overwrite = true;
                    newFile.Content = pdfBinary;
                    newFile.Url = this.FilenamePattern;

                    Microsoft.SharePoint.Client.File uploadFile = targetFolder.Files.Add(newFile);

                    clientContext.Load(uploadFile);
                    clientContext.ExecuteQuery();
                    Log.Debug("Main file uploaded to: " + uploadFile.ServerRelativeUrl);

                    foreach (AttachmentResponseItem att in attachments)
                    {
                        FileCreationInformation newAtt = new FileCreationInformation
                        {
                            Content = att.GetData(context),
                            Overwrite = true,
                            Url = this.FilenamePattern.Replace(".pdf", "_") + att.FileName + "." + att.FileExtension
                        };

                        Microsoft.SharePoint.Client.File attachmentFile = targetFolder.Files.Add(newAtt);

                        clientContext.Load(attachmentFile);
                        clientContext.ExecuteQuery();

                        Log.Debug("Attachment uploaded successfully. Attachment URL: " + attachmentFile.ServerRelativeUrl);
                    }
                }

                Log.Debug("All files and attachments uploaded successfully.");
                return Result.Success("pdf successfully stored...");
            }
            catch (ServerException ex)
            {
                Log.Error($"Skjema {FilenamePattern} ikke lagret i SharePointOnline " + ex.Message, ex);
                SendEmail("Skjema " + FilenamePattern + " ikke lagret i SharePointOnline " + ex.Message, pdfBinary);

                return Result.Failed("Skjema " + FilenamePattern + " ikke lagret i SharePointOnline : " + ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error($"Skjema {FilenamePattern} ikke lagret i SharePointOnline " + ex.Message, ex);
                SendEmail("Skjema " + FilenamePattern + " ikke lagret i SharePointOnline " + ex.Message, pdfBinary);

                return Result.Failed("Skjema " + FilenamePattern + " ikke lagret i SharePointOnline : " + ex.Message);
            }
        }

        /// <summary>
        /// Strips the braces, reparses _data, and runs a recursive-descent JSONPath query on the
        /// lowercased name, so the value is found at any depth. With no hits it throws, which
        /// Execute turns into a parsing failure; with several hits the last one wins.
        /// </summary>
        public string Replacor(System.Text.RegularExpressions.Match m)
        {
            string t = m.Value.Trim('{', '}');
            JObject doc = (JObject)JsonConvert.DeserializeObject(_data);


            List<string> res = doc.SelectTokens("$.." + t.ToLower()).Select(token => token.Value<string>()).ToList();
            if (res.Count < 1)
            {
                throw new Exception("Parsing av string feilet... Value: " + m.Value);
            }
            return res.LastOrDefault();
        }

        /// <summary>
        /// The PDF is attached only when present; the SMTP host and credentials come from
        /// application settings.
        /// </summary>
        private void SendEmail(string message, byte[] pdfBinary)
        {
            string from = "noreply@org.example";

            using (System.Net.Mail.MailMessage msg = new MailMessage(from, Mottaker, "Fra skjema", message))
            {
                if (pdfBinary != null)
                {
                    System.Net.Mail.Attachment a = new System.Net.Mail.Attachment(new MemoryStream(pdfBinary), "test.pdf", "application/octet-stream");

                    msg.Attachments.Add(a);
                }

                using (SmtpClient client = new SmtpClient(Settings.Default.smtpHost))
                {
                    client.UseDefaultCredentials = false;
                    client.Credentials = new NetworkCredential(Settings.Default.smtpUsername, Settings.Default.smtpPassword);

                    client.Send(msg);
                }
            }
        }
        /// <summary>
        /// Removes the braces and splits on "/"; with exactly two parts, each is used as an element
        /// name and the selectedOption of the first such element is taken, so "{A}/{B}" gives
        /// "optA/optB". A missing element or attribute throws, is logged, and yields an empty
        /// string.
        /// </summary>
        private string GetPathfromXML(string path, XmlDocument doc)
        {
            try
            {
                string[] arrFields = path.Replace("{", string.Empty).Replace("}", string.Empty).Split('/');
                if (arrFields.Length == 2)
                {
                    string firstDropDown = doc.GetElementsByTagName(arrFields[0])[0].Attributes["selectedOption"].Value;
                    string secondDropDown = doc.GetElementsByTagName(arrFields[1])[0].Attributes["selectedOption"].Value;
                    return $"{firstDropDown}/{secondDropDown}";
                }
            }
            catch(Exception ex)
            {
                Log.Error("Dropdown eksisterer ikke for mappesti " + ex);
            }
            return string.Empty;
        }
    }
}
