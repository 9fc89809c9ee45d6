// Stand-in for a Microsoft Exchange server: answers the JSON calls of the EWS stand-in (stubs/Ews) from mailboxes.json and in-memory calendars.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExchangeServer
{
    class Mailbox
    {
        public string Address;
        public string Name;
        public string Password;
        public JObject Phones;
        public List<string> Folders;
        public List<JObject> Calendar = new List<JObject>();
    }

    // An error answer: sent as {"error": message}, which the library throws as ServiceResponseException.
    class Fault : Exception
    {
        public Fault(string message) : base(message)
        {
        }
    }

    static class Program
    {
        const string GoidPrefix = "040000008200E00074C5B7101A82E008";
        static readonly string[] Editable = { "subject", "body", "start", "end", "sensitivity", "requiredAttendees", "optionalAttendees", "resources" };
        static readonly object Gate = new object();
        static readonly List<Mailbox> Mailboxes = new List<Mailbox>();
        static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();
        static Mailbox account;

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono ExchangeServer.exe PORT [DATAFILE]");
                return 2;
            }
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mailboxes.json");
            var data = Parse(File.ReadAllText(dataFile));
            account = AddMailbox(data["serviceAccount"]);
            foreach (var entry in data["rooms"].Concat(data["people"]))
            {
                AddMailbox(entry);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Exchange stand-in listening on http://127.0.0.1:" + args[0] + "/ (" + Mailboxes.Count + " mailboxes, service account " + account.Address + ")");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        static Mailbox AddMailbox(JToken entry)
        {
            var mailbox = new Mailbox
            {
                Address = (string)entry["address"],
                Name = (string)entry["name"],
                Password = (string)entry["password"],
                Phones = entry["phones"] as JObject ?? new JObject(),
                Folders = entry["calendarFolders"] == null ? new List<string>() : entry["calendarFolders"].ToObject<List<string>>()
            };
            foreach (JObject item in entry["calendar"] ?? new JArray())
            {
                item["id"] = NewId();
                mailbox.Calendar.Add(item);
            }
            Mailboxes.Add(mailbox);
            return mailbox;
        }

        static void Handle(HttpListenerContext context)
        {
            int status = 200;
            string answer;
            try
            {
                if (!Authorized(context.Request.Headers["Authorization"]))
                {
                    status = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Exchange\"");
                    answer = "{\"error\":\"Unauthorized\"}";
                }
                else
                {
                    var request = Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    lock (Gate)
                    {
                        answer = Execute(request).ToString(Formatting.None);
                    }
                }
            }
            catch (Fault fault)
            {
                answer = new JObject { { "error", fault.Message } }.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                status = 500;
                answer = new JObject { { "error", "Internal server error: " + ex.Message } }.ToString(Formatting.None);
            }
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            int colon = pair.IndexOf(':');
            // Only the service account's address and password are accepted here, and the Password
            // of every other mailbox is never checked, whereas Exchange lets any user with valid
            // credentials sign in.
            return colon > 0 && Same(pair.Substring(0, colon), account.Address) && pair.Substring(colon + 1) == account.Password;
        }

        static JObject Execute(JObject request)
        {
            switch ((string)request["op"])
            {
                case "FindAppointments":
                {
                    var mailbox = MailboxOf(request);
                    DateTime start = Date(request["start"]), end = Date(request["end"]);
                    return Items(mailbox, mailbox.Calendar.Where(i => Date(i["start"]) < end && Date(i["end"]) > start).OrderBy(i => Date(i["start"])));
                }
                case "FindItems":
                {
                    var mailbox = MailboxOf(request);
                    var filter = request["filter"];
                    return Items(mailbox, mailbox.Calendar.Where(i => JToken.DeepEquals(PropertyValue(i, filter), filter["value"])).Take((int?)request["max"] ?? int.MaxValue));
                }
                case "CreateItem":
                {
                    var mailbox = MailboxOf(request);
                    var item = new JObject { { "extendedProperties", new JArray() } };
                    Apply(item, (JObject)request["item"]);
                    item["id"] = NewId();
                    item["iCalUid"] = GoidPrefix + BitConverter.ToString(RandomBytes(16)).Replace("-", "");
                    item["created"] = item["modified"];
                    // Items made here are never recurring: isRecurring is fixed to false and Apply
                    // copies only the Editable fields, so a recurrence in the request is dropped,
                    // whereas a real Exchange server can create recurring appointments.
                    item["isRecurring"] = false;
                    item["myResponseType"] = "Organizer";
                    item["organizer"] = new JObject { { "name", mailbox.Name }, { "address", mailbox.Address } };
                    mailbox.Calendar.Add(item);
                    return new JObject { { "item", Out(mailbox, item) } };
                }
                case "GetItem":
                {
                    Mailbox mailbox;
                    var item = FindItem(request, out mailbox);
                    return new JObject { { "item", Out(mailbox, item) } };
                }
                case "UpdateItem":
                {
                    Mailbox mailbox;
                    var item = FindItem(request, out mailbox);
                    Apply(item, (JObject)request["changes"]);
                    return new JObject { { "item", Out(mailbox, item) } };
                }
                case "DeleteItem":
                {
                    Mailbox mailbox;
                    var item = FindItem(request, out mailbox);
                    mailbox.Calendar.Remove(item);
                    return new JObject();
                }
                case "ResolveName":
                {
                    string name = ((string)request["name"] ?? "").Trim();
                    // Only an exact, case-insensitive match on the address, or failing that on the
                    // display name, resolves here; Exchange's ResolveNames also matches partial
                    // names, so a prefix such as a first name finds nothing in this stub.
                    var found = Mailboxes.Where(m => Same(m.Address, name)).ToList();
                    if (found.Count == 0)
                    {
                        found = Mailboxes.Where(m => Same(m.Name, name)).ToList();
                    }
                    return new JObject { { "resolutions", new JArray(found.Select(m => new JObject { { "name", m.Name }, { "address", m.Address }, { "phones", m.Phones } })) } };
                }
                case "FindFolders":
                    return new JObject { { "totalCount", MailboxOf(request).Folders.Count } };
                default:
                    throw new Fault("The request is invalid: unknown operation " + request["op"] + ".");
            }
        }

        // Copies the editable fields given and merges extended properties (keyed by set and name or id).
        static void Apply(JObject item, JObject changes)
        {
            foreach (var field in Editable.Where(f => changes[f] != null))
            {
                item[field] = changes[field].DeepClone();
            }
            var properties = (JArray)item["extendedProperties"];
            foreach (var property in changes["extendedProperties"] ?? new JArray())
            {
                var old = properties.FirstOrDefault(p => Key(p) == Key(property));
                if (old != null)
                {
                    old.Remove();
                }
                properties.Add(property.DeepClone());
            }
            item["modified"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
        }

        static string Key(JToken property)
        {
            return property["set"] + "/" + ((string)property["name"] ?? "#" + property["id"]);
        }

        // The global object id (Meeting set, id 3) is the base64 of the hex ICalUid's bytes.
        static JToken PropertyValue(JObject item, JToken filter)
        {
            if ((string)filter["set"] == "Meeting" && (int?)filter["id"] == 3)
            {
                string uid = (string)item["iCalUid"] ?? "";
                var bytes = Enumerable.Range(0, uid.Length / 2).Select(i => Convert.ToByte(uid.Substring(i * 2, 2), 16)).ToArray();
                return Convert.ToBase64String(bytes);
            }
            var property = item["extendedProperties"].FirstOrDefault(p => Key(p) == Key(filter));
            return property == null ? null : property["value"];
        }

        static JObject Items(Mailbox mailbox, IEnumerable<JObject> items)
        {
            return new JObject { { "items", new JArray(items.Select(i => Out(mailbox, i))) } };
        }

        // A copy of the item with the number of other items in its calendar that overlap it.
        static JObject Out(Mailbox mailbox, JObject item)
        {
            var copy = (JObject)item.DeepClone();
            DateTime start = Date(item["start"]), end = Date(item["end"]);
            copy["conflictingMeetingCount"] = mailbox.Calendar.Count(o => o != item && Date(o["start"]) < end && Date(o["end"]) > start);
            return copy;
        }

        static Mailbox MailboxOf(JObject request)
        {
            string address = (string)request["mailbox"];
            if (address == null)
            {
                return account;
            }
            var mailbox = Mailboxes.FirstOrDefault(m => Same(m.Address, address));
            if (mailbox == null)
            {
                throw new Fault("The SMTP address has no mailbox associated with it.");
            }
            return mailbox;
        }

        static JObject FindItem(JObject request, out Mailbox owner)
        {
            string id = (string)request["id"];
            foreach (var mailbox in Mailboxes)
            {
                var item = mailbox.Calendar.FirstOrDefault(i => (string)i["id"] == id);
                if (item != null)
                {
                    owner = mailbox;
                    return item;
                }
            }
            throw new Fault("The specified object was not found in the store.");
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        static DateTime Date(JToken value)
        {
            return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        static string NewId()
        {
            return Convert.ToBase64String(RandomBytes(40));
        }

        static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            Random.GetBytes(bytes);
            return bytes;
        }

        static JObject Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }
    }
}
