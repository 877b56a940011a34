/*
 * Takes the form's XML, copies a non-blank TestId value into GlobalPersonId, and posts the
 * document as a multipart file upload to the configured Url. Execute reads the XML and the
 * reference number from the action context and hands them to PostXmlData, which sends the request
 * and turns the HTTP status into a Result.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using eDocument.Core.Actions;
using eDocument.Core.Actions.Configuration;
using Common.Logging;

namespace Garmezo.Preutfylling
{
    [Action(typeof(XmlResponseItem), Caption = "Send til NPOS API")]
    public class DbAction : IAction
    {
        [ActionProperty]
        public string Url { get; set; }
        public async Task<Result> Execute(IActionContext context)
        {
            var xmlResponseItem = context.GetResponseItem<XmlResponseItem>();
            var skjemaXml = xmlResponseItem.GetData(context);
            XmlNamespaceManager xnm = new XmlNamespaceManager(skjemaXml.NameTable);
            xnm.AddNamespace("edoc", "http://www.edocument.no");
            // The null-conditional means a form with no TestId element gives null, so
            // GlobalPersonId is left as it is.
            var testId = skjemaXml.SelectSingleNode("//TestId", xnm)?.InnerText;
            // The XPath expressions use no "edoc" prefix, so they match only elements with no
            // namespace, anywhere in the document.
            if(!string.IsNullOrWhiteSpace(testId))
                skjemaXml.SelectSingleNode("//GlobalPersonId", xnm).InnerText = testId;

            return PostXmlData(this.Url, skjemaXml, context.CoreModel.ReferenceNumber);
        }

        public Result PostXmlData(string apiUrl, XmlDocument skjemaXml, string refNr)
        {

            // Convert XML string to bytes
            var xmlBytes = Encoding.UTF8.GetBytes(skjemaXml.OuterXml);


            // Send POST request to API
            using (HttpClient client = new HttpClient())
            {
                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    // The XML goes in a form part named "xmldokument" whose file name is the
                    // reference number plus ".xml", for example "AB123" becomes "AB123.xml".
                    formData.Add(new StreamContent(new MemoryStream(xmlBytes)), "xmldokument", refNr + ".xml");

                    client.DefaultRequestHeaders.Add("X-Requested-By", "eDocument");
                    // The call blocks on the task, so PostXmlData stays synchronous.
                    var response = client.PostAsync(apiUrl, formData).Result;

                    // Only a 500 response has its body read into the failure message; other
                    // non-success codes report just the reason phrase.
                    if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    {
                        var responseContent = response.Content.ReadAsStringAsync().Result;

                        return Result.Failed(string.Format("Internal server error - {0}", responseContent));
                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        return Result.Failed(string.Format("Noe gikk galt - Ingen respons fra API - {0}", response.ReasonPhrase));
                    }

                    // The success message carries the status code name, for example "OK" or
                    // "Created".
                    return Result.Success(string.Format("Skjema sendt til Npos - Svar fra API - {0}", response.StatusCode));
                }
            }

        }
    }

   
}
