// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): the small types, enums and exceptions this project uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// These enums hold only some of the members of their EWS counterparts, so their numeric values
    /// can differ (the EWS ConflictResolutionMode starts with NeverOverwrite, not AutoResolve).
    /// </summary>
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013 }
    public enum BodyType { HTML, Text }
    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum ConflictResolutionMode { AutoResolve }
    public enum SendInvitationsOrCancellationsMode { SendOnlyToAll }
    public enum DeleteMode { HardDelete }
    public enum WellKnownFolderName { Calendar }
    public enum ItemTraversal { Shallow }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum DefaultExtendedPropertySet { Meeting, Appointment }
    public enum MapiPropertyType { Binary, String, StringArray }
    public enum PhoneNumberKey { BusinessPhone, MobilePhone, HomePhone }
    public enum ResolveNameSearchLocation { ContactsThenDirectory }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message) : base(message) { }
    }

    /// <summary>
    /// Only a message is kept here; the EWS exception also carries the error code the server
    /// returned.
    /// </summary>
    public class ServiceResponseException : ServiceRemoteException
    {
        public ServiceResponseException(string message) : base(message) { }
    }

    /// <summary>
    /// This derives straight from Exception, unlike EWS, where ServiceRequestException is a
    /// ServiceRemoteException, so a catch of ServiceRemoteException misses it here.
    /// </summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException) { }
    }

    public abstract class ExchangeCredentials
    {
        internal abstract string AuthorizationHeader { get; }
    }

    public class WebCredentials : ExchangeCredentials
    {
        private readonly string user;
        private readonly string password;

        public WebCredentials(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        /// <summary>
        /// A Basic header built from the user and password is always sent, unlike EWS
        /// WebCredentials, which wrap a NetworkCredential and let the HTTP stack negotiate schemes
        /// such as NTLM.
        /// </summary>
        internal override string AuthorizationHeader => "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(user + ":" + password));
    }

    public class MessageBody
    {
        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        /// <summary>
        /// BodyType is read-only and internal here, while EWS exposes it as a public settable
        /// property.
        /// </summary>
        internal BodyType BodyType { get; private set; }
        public string Text { get; set; }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class Attendee : EmailAddress
    {
        public MeetingResponseType? ResponseType { get; set; }
    }

    public class AttendeeCollection : IEnumerable<Attendee>
    {
        internal readonly List<Attendee> Items = new List<Attendee>();

        public Attendee Add(string smtpAddress)
        {
            var attendee = new Attendee { Address = smtpAddress };
            Items.Add(attendee);
            return attendee;
        }

        public IEnumerator<Attendee> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Mailbox
    {
        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        internal string Address { get; private set; }

        public static implicit operator Mailbox(string smtpAddress) => new Mailbox(smtpAddress);
    }

    public class FolderId
    {
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        internal WellKnownFolderName FolderName { get; private set; }
        internal Mailbox Mailbox { get; private set; }
    }

    public class ItemId
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }
    }

    public abstract class PropertyDefinitionBase { }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public static class AppointmentSchema
    {
        public static readonly PropertyDefinition ConflictingMeetingCount = new PropertyDefinition("ConflictingMeetingCount");
    }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Name = name;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Id = id;
            MapiType = mapiType;
        }

        public string Name { get; private set; }
        internal int? Id { get; private set; }
        internal DefaultExtendedPropertySet PropertySet { get; private set; }
        internal MapiPropertyType MapiType { get; private set; }

        internal bool SameAs(ExtendedPropertyDefinition other) => PropertySet == other.PropertySet && Name == other.Name && Id == other.Id;
    }

    public class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition propertyDefinition, object value)
        {
            PropertyDefinition = propertyDefinition;
            Value = value;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }
        public object Value { get; set; }
    }

    public class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        internal readonly List<ExtendedProperty> Items = new List<ExtendedProperty>();

        internal void Set(ExtendedPropertyDefinition definition, object value)
        {
            Items.RemoveAll(p => p.PropertyDefinition.SameAs(definition));
            Items.Add(new ExtendedProperty(definition, value));
        }

        public IEnumerator<ExtendedProperty> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PropertySet
    {
        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            BasePropertySet = basePropertySet;
            AdditionalProperties = new List<PropertyDefinitionBase>(additionalProperties ?? new PropertyDefinitionBase[0]);
        }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
            : this(basePropertySet, (IEnumerable<PropertyDefinitionBase>)additionalProperties) { }

        public static PropertySet IdOnly => new PropertySet(BasePropertySet.IdOnly);

        public BodyType? RequestedBodyType { get; set; }
        internal BasePropertySet BasePropertySet { get; private set; }
        internal List<PropertyDefinitionBase> AdditionalProperties { get; private set; }
    }

    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public ItemTraversal Traversal { get; set; }
        public PropertySet PropertySet { get; set; }
        internal DateTime StartDate { get; private set; }
        internal DateTime EndDate { get; private set; }
    }

    public class ItemView
    {
        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        public PropertySet PropertySet { get; set; }
        internal int PageSize { get; private set; }
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public PropertySet PropertySet { get; set; }
        internal int PageSize { get; private set; }
    }

    public abstract class SearchFilter
    {
        public class IsEqualTo : SearchFilter
        {
            public PropertyDefinitionBase PropertyDefinition { get; set; }
            public object Value { get; set; }
        }
    }

    /// <summary>
    /// Only enumeration is offered here; the EWS class also has TotalCount, MoreAvailable and
    /// Items.
    /// </summary>
    public class FindItemsResults<T> : IEnumerable<T>
    {
        private readonly List<T> items;

        internal FindItemsResults(List<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FindFoldersResults
    {
        internal FindFoldersResults(int totalCount)
        {
            TotalCount = totalCount;
        }

        public int TotalCount { get; private set; }
    }

    /// <summary>
    /// Lookup here is only through TryGetValue; EWS also offers an indexer by key.
    /// </summary>
    public class PhoneNumberDictionary
    {
        internal readonly Dictionary<PhoneNumberKey, string> Entries = new Dictionary<PhoneNumberKey, string>();

        public bool TryGetValue(PhoneNumberKey key, out string phoneNumber) => Entries.TryGetValue(key, out phoneNumber);
    }

    public class Contact
    {
        internal Contact(string displayName, PhoneNumberDictionary phoneNumbers)
        {
            DisplayName = displayName;
            PhoneNumbers = phoneNumbers;
        }

        public string DisplayName { get; private set; }
        public PhoneNumberDictionary PhoneNumbers { get; private set; }
    }

    public class NameResolution
    {
        internal NameResolution(EmailAddress mailbox, Contact contact)
        {
            Mailbox = mailbox;
            Contact = contact;
        }

        public EmailAddress Mailbox { get; private set; }
        public Contact Contact { get; private set; }
    }

    /// <summary>
    /// Only Count and an indexer are here; the EWS collection can also be enumerated.
    /// </summary>
    public class NameResolutionCollection
    {
        private readonly List<NameResolution> items;

        internal NameResolutionCollection(List<NameResolution> items)
        {
            this.items = items;
        }

        public int Count => items.Count;
        public NameResolution this[int index] => items[index];
    }
}
