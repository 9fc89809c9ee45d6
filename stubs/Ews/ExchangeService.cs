// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): only the members this project calls, talking to the Exchange stand-in in stubs/ExchangeServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        private readonly ExchangeVersion requestedServerVersion;

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            this.requestedServerVersion = requestedServerVersion;
        }

        public ExchangeCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public bool TraceEnabled { get; set; }
        public ITraceListener TraceListener { get; set; }

        /// <summary>
        /// Only two HTTPS endpoints and the redirects the callback accepts are tried, unlike EWS,
        /// which also looks up an Active Directory service connection point, an HTTP redirect
        /// endpoint and a DNS SRV record.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            var url = AutodiscoverService.Discover(emailAddress, Credentials, validateRedirectionUrlCallback, Trace);
            if (url == null)
            {
                throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            }
            Url = url;
        }

        public FindItemsResults<Appointment> FindAppointments(FolderId folderId, CalendarView calendarView)
        {
            var response = Call(new JObject
            {
                { "op", "FindAppointments" },
                { "mailbox", MailboxOf(folderId) },
                { "start", Wire.Date(calendarView.StartDate) },
                { "end", Wire.Date(calendarView.EndDate) }
            });
            return new FindItemsResults<Appointment>(response["items"].Select(j => Appointment.FromJson(this, j)).ToList());
        }

        public FindItemsResults<Item> FindItems(FolderId folderId, SearchFilter searchFilter, ItemView view)
        {
            // Only an IsEqualTo filter on an extended property works here; any other filter throws
            // InvalidCastException, unlike EWS, which accepts any search filter.
            var filter = (SearchFilter.IsEqualTo)searchFilter;
            var definition = (ExtendedPropertyDefinition)filter.PropertyDefinition;
            var response = Call(new JObject
            {
                { "op", "FindItems" },
                { "mailbox", MailboxOf(folderId) },
                { "max", view.PageSize },
                { "filter", new JObject
                    {
                        { "set", definition.PropertySet.ToString() },
                        { "name", definition.Name },
                        { "id", definition.Id },
                        { "value", filter.Value == null ? JValue.CreateNull() : JToken.FromObject(filter.Value) }
                    } }
            });
            return new FindItemsResults<Item>(response["items"].Select(j => (Item)Appointment.FromJson(this, j)).ToList());
        }

        /// <summary>
        /// Location and returnContactDetails are ignored and a Contact is always filled in, unlike
        /// EWS, which returns no contact details when returnContactDetails is false.
        /// </summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation location, bool returnContactDetails)
        {
            var response = Call(new JObject { { "op", "ResolveName" }, { "name", nameToResolve } });
            var resolutions = new List<NameResolution>();
            foreach (var r in response["resolutions"])
            {
                var phones = new PhoneNumberDictionary();
                foreach (var phone in ((JObject)r["phones"] ?? new JObject()).Properties())
                {
                    phones.Entries[Wire.Enum<PhoneNumberKey>(phone.Name)] = (string)phone.Value;
                }
                var mailbox = new EmailAddress { Name = (string)r["name"], Address = (string)r["address"] };
                resolutions.Add(new NameResolution(mailbox, new Contact(mailbox.Name, phones)));
            }
            return new NameResolutionCollection(resolutions);
        }

        /// <summary>
        /// The view is ignored and only a total count comes back, whereas EWS also returns the
        /// folders themselves.
        /// </summary>
        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            var response = Call(new JObject { { "op", "FindFolders" }, { "folder", parentFolderName.ToString() } });
            return new FindFoldersResults((int)response["totalCount"]);
        }

        // One JSON request per call: POST to Url, Basic credentials, JSON answer; {"error": ...} is a server-side failure.
        internal JObject Call(JObject request)
        {
            if (Url == null)
            {
                throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            }
            // Requests and answers are JSON here, whereas EWS exchanges SOAP XML messages with the
            // server.
            request["version"] = requestedServerVersion.ToString();
            string text = request.ToString(Formatting.None);
            Trace("EwsRequest", text);
            JObject response;
            try
            {
                using (var answer = Post(Url.AbsoluteUri, "application/json", text, Credentials, 100000))
                using (var reader = new StreamReader(answer.GetResponseStream(), Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                Trace("EwsResponse", text);
                response = Wire.Parse(text);
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is JsonException)
            {
                throw new ServiceRequestException("The request failed. " + ex.Message, ex);
            }
            if (response["error"] != null)
            {
                throw new ServiceResponseException((string)response["error"]);
            }
            return response;
        }

        internal static HttpWebResponse Post(string url, string contentType, string body, ExchangeCredentials credentials, int timeout)
        {
            var http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = "POST";
            http.ContentType = contentType + "; charset=utf-8";
            http.Timeout = timeout;
            http.AllowAutoRedirect = false;
            if (credentials != null)
            {
                http.Headers[HttpRequestHeader.Authorization] = credentials.AuthorizationHeader;
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            using (var stream = http.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            return (HttpWebResponse)http.GetResponse();
        }

        private void Trace(string traceType, string traceMessage)
        {
            if (TraceEnabled && TraceListener != null)
            {
                TraceListener.Trace(traceType, traceMessage);
            }
        }

        private static string MailboxOf(FolderId folderId)
        {
            return folderId.Mailbox == null ? null : folderId.Mailbox.Address;
        }
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    using Microsoft.Exchange.WebServices.Data;

    // Asks autodiscover.DOMAIN and then DOMAIN for the EWS URL, following redirects the caller accepts.
    internal static class AutodiscoverService
    {
        private const string RequestBody = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Autodiscover xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006\"><Request><EMailAddress>{0}</EMailAddress><AcceptableResponseSchema>http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a</AcceptableResponseSchema></Request></Autodiscover>";

        internal static Uri Discover(string emailAddress, ExchangeCredentials credentials, AutodiscoverRedirectionUrlValidationCallback validate, Action<string, string> trace)
        {
            string domain = emailAddress.Substring(emailAddress.IndexOf('@') + 1);
            var urls = new List<string> { "https://autodiscover." + domain + "/autodiscover/autodiscover.xml", "https://" + domain + "/autodiscover/autodiscover.xml" };
            for (int i = 0; i < urls.Count && i < 10; i++)
            {
                trace("AutodiscoverConfiguration", "Trying to call Autodiscover for " + emailAddress + " on " + urls[i] + ".");
                try
                {
                    using (var response = ExchangeService.Post(urls[i], "text/xml", string.Format(RequestBody, WebUtility.HtmlEncode(emailAddress)), credentials, 5000))
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        string body = reader.ReadToEnd();
                        string ewsUrl = Element(body, "EwsUrl");
                        if (ewsUrl != null)
                        {
                            trace("AutodiscoverConfiguration", "Autodiscover found the EWS URL " + ewsUrl + ".");
                            return new Uri(ewsUrl);
                        }
                        string redirect = (int)response.StatusCode / 100 == 3 ? response.Headers[HttpResponseHeader.Location] : Element(body, "RedirectUrl");
                        if (redirect != null && validate(redirect))
                        {
                            trace("AutodiscoverConfiguration", "Redirection to " + redirect + " accepted.");
                            urls.Insert(i + 1, redirect);
                        }
                        else
                        {
                            trace("AutodiscoverConfiguration", "No EWS URL from " + urls[i] + (redirect != null ? "; redirection to " + redirect + " refused." : "."));
                        }
                    }
                }
                catch (Exception ex) when (ex is WebException || ex is IOException || ex is UriFormatException)
                {
                    trace("AutodiscoverConfiguration", "Request to " + urls[i] + " failed: " + ex.Message);
                }
            }
            return null;
        }

        private static string Element(string xml, string name)
        {
            var match = Regex.Match(xml, "<" + name + ">\\s*([^<]+?)\\s*</" + name + ">");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }
}
