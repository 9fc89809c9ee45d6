// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): the service objects this project uses and their JSON form on the wire.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceObject
    {
        public abstract void Load(PropertySet propertySet);
    }

    public abstract class Item : ServiceObject { }

    public class Appointment : Item
    {
        private readonly ExchangeService service;
        private JObject lastKnown = new JObject();

        public Appointment(ExchangeService service)
        {
            this.service = service;
            RequiredAttendees = new AttendeeCollection();
            OptionalAttendees = new AttendeeCollection();
            Resources = new AttendeeCollection();
            ExtendedProperties = new ExtendedPropertyCollection();
        }

        /// <summary>
        /// Every property here can be read at any time and holds a default when not loaded, unlike
        /// EWS, which throws ServiceObjectPropertyException for a property that was neither loaded
        /// nor assigned.
        /// </summary>
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public ItemId Id { get; private set; }
        public string ICalUid { get; private set; }
        public DateTime DateTimeCreated { get; private set; }
        public DateTime LastModifiedTime { get; private set; }
        public bool IsRecurring { get; private set; }
        public MeetingResponseType MyResponseType { get; private set; }
        public EmailAddress Organizer { get; private set; }
        public AttendeeCollection RequiredAttendees { get; private set; }
        public AttendeeCollection OptionalAttendees { get; private set; }
        public AttendeeCollection Resources { get; private set; }
        public int ConflictingMeetingCount { get; private set; }
        public ExtendedPropertyCollection ExtendedProperties { get; private set; }

        public static Appointment Bind(ExchangeService service, ItemId id)
        {
            var appointment = new Appointment(service) { Id = id };
            appointment.Load(null);
            return appointment;
        }

        /// <summary>
        /// The property set is ignored and the whole item is always loaded, unlike EWS, which loads
        /// only the properties the set names.
        /// </summary>
        public override void Load(PropertySet propertySet)
        {
            Populate(service.Call(new JObject { { "op", "GetItem" }, { "id", RequireId() } })["item"]);
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            ExtendedProperties.Set(extendedPropertyDefinition, value);
        }

        public void Save(FolderId destinationFolderId)
        {
            string mailbox = destinationFolderId.Mailbox == null ? null : destinationFolderId.Mailbox.Address;
            Populate(service.Call(new JObject { { "op", "CreateItem" }, { "mailbox", mailbox }, { "item", ToJson() } })["item"]);
        }

        /// <summary>
        /// Both modes are ignored here, whereas EWS applies the conflict resolution mode and sends
        /// invitations or cancellations as the second mode says.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            // Only the fields that differ from what the server last gave back are sent.
            var changes = new JObject();
            foreach (var field in ToJson().Properties())
            {
                if (!JToken.DeepEquals(field.Value, lastKnown[field.Name]))
                {
                    changes.Add(field.Name, field.Value);
                }
            }
            Populate(service.Call(new JObject { { "op", "UpdateItem" }, { "id", RequireId() }, { "changes", changes } })["item"]);
        }

        /// <summary>
        /// The delete mode is ignored here, while EWS uses it to choose between a hard delete, a
        /// soft delete and a move to Deleted Items.
        /// </summary>
        public void Delete(DeleteMode deleteMode)
        {
            service.Call(new JObject { { "op", "DeleteItem" }, { "id", RequireId() } });
        }

        private string RequireId()
        {
            if (Id == null)
            {
                throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            }
            return Id.UniqueId;
        }

        internal static Appointment FromJson(ExchangeService service, JToken json)
        {
            var appointment = new Appointment(service);
            appointment.Populate(json);
            return appointment;
        }

        // The settable fields, as sent on Save and compared on Update.
        private JObject ToJson()
        {
            return new JObject
            {
                { "subject", Subject },
                { "body", Body == null ? null : new JObject { { "type", Body.BodyType.ToString() }, { "text", Body.Text } } },
                { "start", Wire.Date(Start) },
                { "end", Wire.Date(End) },
                { "sensitivity", Sensitivity.ToString() },
                { "requiredAttendees", AttendeesToJson(RequiredAttendees) },
                { "optionalAttendees", AttendeesToJson(OptionalAttendees) },
                { "resources", AttendeesToJson(Resources) },
                { "extendedProperties", new JArray(ExtendedProperties.Select(p => new JObject
                    {
                        { "set", p.PropertyDefinition.PropertySet.ToString() },
                        { "name", p.PropertyDefinition.Name },
                        { "id", p.PropertyDefinition.Id },
                        { "type", p.PropertyDefinition.MapiType.ToString() },
                        { "value", p.Value == null ? JValue.CreateNull() : JToken.FromObject(p.Value) }
                    })) }
            };
        }

        private void Populate(JToken json)
        {
            Id = new ItemId((string)json["id"]);
            Subject = (string)json["subject"];
            var body = json["body"] as JObject;
            Body = body == null ? null : new MessageBody(Wire.Enum<BodyType>(body["type"]), (string)body["text"]);
            Start = Wire.Date(json["start"]);
            End = Wire.Date(json["end"]);
            ICalUid = (string)json["iCalUid"];
            DateTimeCreated = Wire.Date(json["created"]);
            LastModifiedTime = Wire.Date(json["modified"]);
            Sensitivity = Wire.Enum<Sensitivity>(json["sensitivity"]);
            IsRecurring = (bool?)json["isRecurring"] ?? false;
            MyResponseType = Wire.Enum<MeetingResponseType>(json["myResponseType"]);
            var organizer = json["organizer"] as JObject;
            Organizer = organizer == null ? null : new EmailAddress { Name = (string)organizer["name"], Address = (string)organizer["address"] };
            AttendeesFromJson(RequiredAttendees, json["requiredAttendees"]);
            AttendeesFromJson(OptionalAttendees, json["optionalAttendees"]);
            AttendeesFromJson(Resources, json["resources"]);
            ConflictingMeetingCount = (int?)json["conflictingMeetingCount"] ?? 0;
            ExtendedProperties.Items.Clear();
            foreach (var p in json["extendedProperties"] ?? new JArray())
            {
                var set = Wire.Enum<DefaultExtendedPropertySet>(p["set"]);
                var type = Wire.Enum<MapiPropertyType>(p["type"]);
                var id = (int?)p["id"];
                var definition = id == null
                    ? new ExtendedPropertyDefinition(set, (string)p["name"], type)
                    : new ExtendedPropertyDefinition(set, id.Value, type);
                var value = p["value"] is JArray ? p["value"].ToObject<string[]>() : (p["value"] as JValue)?.Value;
                ExtendedProperties.Items.Add(new ExtendedProperty(definition, value));
            }
            lastKnown = ToJson();
        }

        private static JArray AttendeesToJson(AttendeeCollection attendees)
        {
            return new JArray(attendees.Select(a => new JObject
            {
                { "name", a.Name },
                { "address", a.Address },
                { "responseType", a.ResponseType.HasValue ? a.ResponseType.ToString() : null }
            }));
        }

        private static void AttendeesFromJson(AttendeeCollection attendees, JToken json)
        {
            attendees.Items.Clear();
            foreach (var a in json ?? new JArray())
            {
                var responseType = (string)a["responseType"];
                attendees.Items.Add(new Attendee
                {
                    Name = (string)a["name"],
                    Address = (string)a["address"],
                    ResponseType = responseType == null ? (MeetingResponseType?)null : Wire.Enum<MeetingResponseType>(a["responseType"])
                });
            }
        }
    }

    // Wire conventions: dates are UTC ISO 8601 strings, enums are their names.
    internal static class Wire
    {
        internal static string Date(DateTime value)
        {
            return value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        internal static DateTime Date(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
            {
                return DateTime.MinValue;
            }
            return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToLocalTime();
        }

        internal static T Enum<T>(JToken value) where T : struct
        {
            return value == null || value.Type == JTokenType.Null ? default(T) : (T)System.Enum.Parse(typeof(T), (string)value);
        }

        internal static JObject Parse(string text)
        {
            using (var reader = new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }
    }
}
