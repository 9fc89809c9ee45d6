/*
 * Unit tests for the connector's helpers and rules, run without the site or Exchange: date
 * formatting and time-zone shifts, the mapping of exceptions to API errors, licence checks and
 * their caching, a caching enumerable, and booking rules. Where a rule needs collaborators, small
 * nested subclasses override the virtual members to return fixed answers or count calls, so each
 * assertion depends only on the rule under test. Expected values that depend on the clock or the
 * machine's time zone are computed from DateTime.Today, DateTime.Now or TimeZoneInfo.Local rather
 * than written out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;
using Xunit;
using Attendee = Microsoft.Exchange.WebServices.Data.Attendee;

namespace ExchangeCloudConnector.Tests
{
    public class DateHelperTests
    {
        /// <summary>
        /// A time zone given by display name, in the same form the booking API takes in time_zone.
        /// </summary>
        private const string Tokyo = "(GMT+09:00) Tokyo";

        [Fact]
        public void FormatsAndParsesPanelDatesAndTimes()
        {
            var value = new DateTime(2024, 1, 31, 14, 5, 9);
            Assert.Equal("20240131", DateHelper.RoomWizardDate(value));
            Assert.Equal("140509", DateHelper.RoomWizardTime(value));
            // The date and time strings round-trip: yyyyMMdd and HHmmss parse back to the same
            // DateTime, and a null date gives null instead of throwing.
            Assert.Equal(value, DateHelper.ConvertFromRoomWizard("20240131", "140509"));
            Assert.Null(DateHelper.ConvertFromRoomWizard(null, "140509"));

            // The words "today" and "now" stand for the current local time; five seconds of slack
            // allows for a slow run.
            var now = DateHelper.ConvertFromRoomWizard("today", "now").Value;
            Assert.InRange(DateTime.Now - now, TimeSpan.Zero, TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void ShiftsIntoAndOutOfAZone()
        {
            var local = new DateTime(2024, 1, 31, 12, 0, 0);
            // On a machine at UTC+1, 12:00 local is 11:00 UTC, so Tokyo at UTC+9 reads 12 + 9 - 1
            // = 20:00.
            var inTokyo = local + TimeSpan.FromHours(9) - TimeZoneInfo.Local.GetUtcOffset(local);
            Assert.Equal(inTokyo, DateHelper.AdjustToTimeZone(local, Tokyo));
            // Formatting in Tokyo and parsing back with Tokyo must return the original local time.
            Assert.Equal(local, DateHelper.ConvertFromRoomWizard(DateHelper.RoomWizardDate(local, Tokyo), DateHelper.RoomWizardTime(local, Tokyo), Tokyo));
        }
    }

    public class ApiErrorResponseFactoryTests
    {
        private class LaterDateFormatException : DateFormatException
        {
            public LaterDateFormatException() : base("later") { }
        }

        [Fact]
        public void MapsEachExceptionKind()
        {
            var factory = new ApiErrorResponseFactory();
            var route = new UrlParameterRoute("api", "command", "get_bookings");

            var date = factory.BuildExceptionResponse(new DateFormatException("bad date"), route, "Bookings");
            Assert.Equal(RoomBookingError.IncorrectDate, date.BookingError);
            // The route's command value is copied into the debug info of the error response.
            Assert.Equal("get_bookings", date.DebugInfo.Command);

            Assert.Null(factory.BuildExceptionResponse(new LaterDateFormatException(), route, "Bookings").BookingError);
            Assert.Equal(RoomBookingError.FailedToOpenCalendar, factory.BuildExceptionResponse(new CalendarAccessException("no"), route, "Bookings").BookingError);
            Assert.Equal(RoomBookingError.FailedToOpenCalendar, factory.BuildExceptionResponse(new ExchangeUserNotFoundException("no"), route, "Bookings").BookingError);

            // A null route is accepted, and any unmapped exception gives UnknownError with its
            // message as the description.
            var other = factory.BuildExceptionResponse(new InvalidOperationException("boom"), null, "About");
            Assert.Equal(ApiStatusCode.UnknownError, other.ResultCode);
            Assert.Equal("boom", other.DebugInfo.Desc);
        }
    }

    public class LicenseTests
    {
        /// <summary>
        /// Keeps the two cached licence values as plain in-memory properties, so the test can read
        /// them and set them directly.
        /// </summary>
        private class State : ApplicationState
        {
            public override LicenseKeyValidation? LastLicenseValidationResult { get; set; }
            public override DateTime? LastLicenseValidationDate { get; set; }
        }

        /// <summary>
        /// Returns a fixed Result and counts calls in Checks; GenerateDemoKey always gives "new
        /// demo", so the tests can tell when a new key was made.
        /// </summary>
        private class Validator : LicenseKeyValidator
        {
            public LicenseKeyValidation Result;
            public DateTime? DemoStart;
            public int Checks;

            public Validator(LicenseKeyValidation result) : base(new SiteConfiguration(), new EncryptionHelper())
            {
                Result = result;
            }

            public override LicenseKeyValidation ValidateLicenseConfiguration()
            {
                Checks++;
                return Result;
            }

            public override DateTime? GetDemoStartDate() { return DemoStart; }
            public override bool ValidateLicenseKey(string licenseKey) { return false; }
            public override string GenerateDemoKey() { return "new demo"; }
        }

        /// <summary>
        /// Builds a demo key as the encrypted start date in MMddyyyy and runs the real validator on
        /// it.
        /// </summary>
        private static LicenseKeyValidation ValidateDemo(DateTime started)
        {
            var configuration = new SiteConfiguration { DemoKey = new EncryptionHelper().Encrypt(started.ToString("MMddyyyy")) };
            return new LicenseKeyValidator(configuration, new EncryptionHelper()).ValidateLicenseConfiguration();
        }

        [Fact]
        public void DemoLastsNinetyDays()
        {
            // 89 days old is still valid and 91 days is expired; a configuration with no keys is
            // Invalid.
            Assert.Equal(LicenseKeyValidation.ValidDemo, ValidateDemo(DateTime.Today.AddDays(-89)));
            Assert.Equal(LicenseKeyValidation.DemoExpired, ValidateDemo(DateTime.Today.AddDays(-91)));
            Assert.Equal(LicenseKeyValidation.Invalid, new LicenseKeyValidator(new SiteConfiguration(), new EncryptionHelper()).ValidateLicenseConfiguration());
        }

        [Fact]
        public void FilterRefusesAndCachesOnlyAValidLicence()
        {
            var state = new State();
            var refused = new ActionExecutingContext();
            // An expired demo must make the filter set a Result, refusing the action.
            new RequireValidLicenseAttribute(state, new Validator(LicenseKeyValidation.DemoExpired), new ApiErrorResponseFactory()).OnActionExecuting(refused);
            Assert.NotNull(refused.Result);

            var validator = new Validator(LicenseKeyValidation.Valid);
            var filter = new RequireValidLicenseAttribute(state, validator, new ApiErrorResponseFactory());
            var context = new ActionExecutingContext();
            filter.OnActionExecuting(context);
            filter.OnActionExecuting(context);
            Assert.Null(context.Result);
            // Two calls with a valid licence ran the check once, so a Valid result is reused from
            // state.
            Assert.Equal(1, validator.Checks);

            validator.Result = LicenseKeyValidation.ValidDemo;
            state.LastLicenseValidationDate = DateTime.Now.AddDays(-2);
            // A valid demo, with the last check two days old, is checked on both calls: Checks
            // goes from 1 to 3, so a demo result is not reused the way Valid was.
            filter.OnActionExecuting(context);
            filter.OnActionExecuting(context);
            Assert.Equal(3, validator.Checks);
        }

        [Fact]
        public void ViewModelShowsTheLicenceState()
        {
            var configuration = new SiteConfiguration { LicenseKey = "KEY" };
            Func<Validator, string> text = v => new SiteConfigurationViewModelFactory(v).Build(configuration).CurrentLicenseKey;
            Assert.Equal("Licensed -- KEY", text(new Validator(LicenseKeyValidation.Valid)));
            // The demo started 10 days ago, so 90 - 10 = 80 days remain.
            Assert.Equal("Demo -- 80 days remaining", text(new Validator(LicenseKeyValidation.ValidDemo) { DemoStart = DateTime.Today.AddDays(-10) }));
            Assert.Equal("Demo -- Expired", text(new Validator(LicenseKeyValidation.DemoExpired)));
            Assert.Equal("Unlicensed", text(new Validator(LicenseKeyValidation.Invalid)));
        }

        [Fact]
        public void DownloadKeepsARunningDemoAndMakesOneOnlyWhenAsked()
        {
            var configuration = new SiteConfiguration { Password = "secret", DemoKey = "old demo" };
            // Returns the DemoKey of the configuration after mapping a view model with only
            // UseDemo set.
            Func<LicenseKeyValidation, bool, string> demoKey = (result, useDemo) =>
                new SiteConfigurationViewModelFactory(new Validator(result)).MapFieldsToConfiguration(new SiteConfigurationViewModel { UseDemo = useDemo }, configuration).DemoKey;
            // A running or an expired demo keeps the old key even when a demo is asked for; only
            // an Invalid licence with UseDemo set gets the generated key.
            Assert.Equal("old demo", demoKey(LicenseKeyValidation.ValidDemo, true));
            Assert.Equal("old demo", demoKey(LicenseKeyValidation.DemoExpired, true));
            Assert.Equal("new demo", demoKey(LicenseKeyValidation.Invalid, true));
            Assert.Equal("old demo", demoKey(LicenseKeyValidation.Invalid, false));
        }
    }

    public class CachingEnumerableTests
    {
        [Fact]
        public void ReadsTheSourceOnce()
        {
            var reads = 0;
            // reads counts how many times the source yields an element.
            var cached = Enumerable.Range(1, 3).Select(x => { reads++; return x; }).ToCachingEnumerable();
            Assert.Equal(new[] { 1, 2, 3 }, cached.ToArray());
            Assert.Equal(new[] { 1, 2, 3 }, cached.ToArray());
            // Two full passes but only three reads, so the second pass came from the cache.
            Assert.Equal(3, reads);
        }
    }

    public class BookingRuleTests
    {
        private class Datasource : ExchangeDatasource
        {
            private readonly string[] bookingIds;

            /// <summary>
            /// No Exchange connection is needed, since FindBookings is overridden and ignores its
            /// request.
            /// </summary>
            public Datasource(params string[] bookingIds) : base(null, null)
            {
                this.bookingIds = bookingIds;
            }

            public override IEnumerable<AppointmentWrapper> FindBookings(GetBookingsRequest bookingsRequest)
            {
                // Returns one appointment per given id whatever is asked, so the detector sees
                // exactly these bookings in the range.
                return bookingIds.Select(id => new AppointmentWrapper { Id = new ItemId(id) });
            }
        }

        /// <summary>
        /// Every name fails to resolve, so the attendee factory has to fall back on the
        /// appointment's own data.
        /// </summary>
        private class NobodyResolver : ExchangeNameResolver
        {
            public NobodyResolver() : base(null) { }

            public override ExchangeUser ResolveName(string name)
            {
                throw new ExchangeUserNotFoundException(name);
            }
        }

        private static Attendee Person(string address, MeetingResponseType? response)
        {
            return new Attendee { Address = address, ResponseType = response };
        }

        [Fact]
        public void TheEditedBookingIsNoConflictWithItself()
        {
            var appointment = new AppointmentWrapper { Start = DateTime.Today, End = DateTime.Today.AddHours(1) };
            var request = new EditBookingRequest { RoomId = "room", BookingId = "A" };
            // When the only booking found is the one being edited ("A"), there is no conflict; a
            // second booking "B" in the range is one.
            Assert.False(new AppointmentConflictDetector(new Datasource("A")).ChangeWouldCauseConflict(appointment, request));
            Assert.True(new AppointmentConflictDetector(new Datasource("A", "B")).ChangeWouldCauseConflict(appointment, request));
        }

        [Fact]
        public void AttendeesTakeTheOrganisersCopyAndItsRoles()
        {
            var organizer = new EmailAddress { Name = "Alice", Address = "alice@x" };
            // The room's copy lists the organiser and ignored@x; the expected result below shows
            // that the attendees come from the organiser's copy instead.
            var roomCopy = new AppointmentWrapper { Organizer = organizer, OptionalAttendees = new List<Attendee>(), RequiredAttendees = new List<Attendee> { Person("alice@x", MeetingResponseType.Organizer), Person("ignored@x", null) } };
            var organizersCopy = new AppointmentWrapper { Organizer = organizer, OptionalAttendees = new List<Attendee> { Person("carol@x", null) }, RequiredAttendees = new List<Attendee> { Person("bob@x", MeetingResponseType.Decline) } };

            var attendees = new AttendeeApiFactory(new NobodyResolver()).BuildAttendees(roomCopy, organizersCopy).Attendees;
            // Optional attendees come first, then required ones, then the organiser as host; a
            // null response becomes noresponse and Decline becomes declined.
            Assert.Equal(new[] { "carol@x attendee noresponse", "bob@x attendee declined", "alice@x host noresponse" },
                attendees.Select(a => a.Email + " " + a.Role + " " + a.Status));
        }

        [Fact]
        public void WithoutAttendeesTheHostIsMadeFromHostNameOrOrganiser()
        {
            var appointment = new AppointmentWrapper { HostName = "Dan Visitor", Organizer = new EmailAddress { Name = "Room" }, OptionalAttendees = new List<Attendee>(), RequiredAttendees = new List<Attendee>() };
            var factory = new AttendeeApiFactory(new NobodyResolver());
            // With no attendees at all, a single host is made from HostName with the status
            // accepted.
            var host = factory.BuildAttendees(appointment, null).Attendees.Single();
            Assert.Equal("Dan Visitor host accepted", host.Name + " " + host.Role + " " + host.Status);

            appointment.HostName = null;
            // Without a HostName, the organiser's name, here "Room", is used for the host.
            Assert.Equal("Room", factory.BuildAttendees(appointment, null).Attendees.Single().Name);
        }
    }
}
