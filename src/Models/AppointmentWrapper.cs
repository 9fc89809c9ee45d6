/*
 * Wraps an EWS Appointment in virtual, settable properties that hold a copy of its fields. Given
 * an appointment, the constructor copies those fields at once through LoadWrappedProperties, which
 * runs LoadEditableProperties first. Body and HasConflictingMeetings are read from the appointment
 * on first access and then cached. Update, Save and Delete pass straight through to the wrapped
 * appointment, so it must be set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Models
{
    public class AppointmentWrapper
    {
        /// <summary>
        /// Names of the extended properties that LoadEditableProperties copies into HostName,
        /// MeetingStarted and Impromptu.
        /// </summary>
        public const string HostNameKey = "HostName";
        public const string MeetingStartedKey = "MeetingStarted";
        public const string ImpromptuKey = "Impromptu";

        private MessageBody body;

        public virtual MessageBody Body
        {
            get
            {
                // The body is fetched once. Afterwards the cached value, or one assigned through
                // the setter, is returned without consulting the appointment again.
                if (body == null && ConcreteAppointment != null)
                {
                    body = ConcreteAppointment.Body;

                }
                return body;
            }
            set { body = value; }
        }

        public virtual Appointment ConcreteAppointment { get; set; }

        public virtual MeetingResponseType MyResponseType { get; set; }
        public virtual DateTime Start { get; set; }
        public virtual DateTime End { get; set; }
        public virtual string ICalUid { get; set; }
        public virtual ItemId Id { get; set; }
        public virtual DateTime DateTimeCreated { get; set; }
	    public virtual DateTime LastModifiedTime { get; set; }
        public virtual string Subject { get; set; }
        public virtual Sensitivity Sensitivity { get; set; }
        public virtual bool IsRecurring { get; set; }
        public virtual List<Attendee> OptionalAttendees { get; set; }
        public virtual List<Attendee> RequiredAttendees { get; set; }
        public virtual EmailAddress Organizer { get; set; }
        public virtual string HostName { get; set; }
        public virtual string MeetingStarted { get; set; }
        public virtual string Impromptu { get; set; }

        private bool? hasConflictingMeetings;
	    public virtual bool HasConflictingMeetings
	    {
	        get 
            {
	            // A null field means the value is not yet known. With an appointment present, a
	            // ConflictingMeetingCount of 2 caches true and a count of 0 caches false. With no
	            // appointment and no assigned value, the getter returns false.
	            if(!hasConflictingMeetings.HasValue && ConcreteAppointment != null)
                {
                     hasConflictingMeetings = !(ConcreteAppointment.ConflictingMeetingCount == 0);
                }
	            return hasConflictingMeetings != null && hasConflictingMeetings.Value;
	        }
	        set { hasConflictingMeetings = value; }
	    }

	    /// <summary>
	    /// Leaves ConcreteAppointment null, so the Body and HasConflictingMeetings getters fall
	    /// back to assigned values. The Load methods and Update, Save and Delete dereference the
	    /// appointment, so it must be assigned first.
	    /// </summary>
	    public AppointmentWrapper()
        {
            
        }

        public AppointmentWrapper(Appointment appointment)
        {
            ConcreteAppointment = appointment;
            LoadWrappedProperties();
        }

        /// <summary>
        /// An extended property whose value is not a string yields null. A property that is absent
        /// leaves its field with its previous value.
        /// </summary>
        public virtual void LoadEditableProperties()
        {
            Start = ConcreteAppointment.Start;
            End = ConcreteAppointment.End;
            Subject = ConcreteAppointment.Subject;

            foreach (var ext in ConcreteAppointment.ExtendedProperties)
            {
                if (ext.PropertyDefinition.Name == HostNameKey)
                {
                    HostName = ext.Value as string;
                }

                if (ext.PropertyDefinition.Name == MeetingStartedKey)
                {
                    MeetingStarted = ext.Value as string;
                }

                if (ext.PropertyDefinition.Name == ImpromptuKey)
                {
                    Impromptu = ext.Value as string;
                }
            }
        }

        /// <summary>
        /// Attendee lists are copied into new lists, so adding or removing entries here does not
        /// change the appointment's own collections.
        /// </summary>
        public virtual void LoadWrappedProperties()
        {
            LoadEditableProperties();

            Id = ConcreteAppointment.Id;
            ICalUid = ConcreteAppointment.ICalUid;
            DateTimeCreated = ConcreteAppointment.DateTimeCreated;
            LastModifiedTime = ConcreteAppointment.LastModifiedTime;
            Sensitivity = ConcreteAppointment.Sensitivity;
            IsRecurring = ConcreteAppointment.IsRecurring;
            MyResponseType = ConcreteAppointment.MyResponseType;

            OptionalAttendees = new List<Attendee>(ConcreteAppointment.OptionalAttendees);
            RequiredAttendees = new List<Attendee>(ConcreteAppointment.RequiredAttendees);
            Organizer = ConcreteAppointment.Organizer;
        }

        /// <summary>
        /// Sends the wrapped appointment's own state. Values assigned to this wrapper's properties
        /// are not copied onto it first.
        /// </summary>
        public virtual void Update(ConflictResolutionMode resolution, SendInvitationsOrCancellationsMode mode)
        {
            ConcreteAppointment.Update(resolution, mode);

        }
        public virtual void Save(FolderId folderId)
        {
            ConcreteAppointment.Save(folderId);
        }

        public virtual void Delete(DeleteMode deleteMode)
        {
            ConcreteAppointment.Delete(deleteMode);
        }
    }
}
