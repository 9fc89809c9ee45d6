/*
 * Drives the room-booking API end to end: each test sends a command query string through Site.Api
 * and checks the XML answer, either its result or error code or the booking elements inside it.
 * Bookings that a test adds are never removed, so each test keeps to its own room and day, or
 * picks bookings out by purpose or id, so that it does not see the others' bookings. Times in
 * requests and answers are the machine's local time unless a time_zone is passed, so the expected
 * values are built with ToLocalTime. One test swaps in a slow directory to check that concurrent
 * lookups of one host share a single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace ExchangeCloudConnector.Tests
{
    public class BookingTests : IClassFixture<DemoSite>
    {
        /// <summary>
        /// Ready-made room_id parameters for the two rooms, appended after a "&amp;" by the helpers
        /// below.
        /// </summary>
        private const string Board = "room_id=boardroom@contoso.example";
        private const string Huddle = "room_id=huddle@contoso.example";

        /// <summary>
        /// Asks for one whole day, 000000 to 235959; extra is appended unchanged, so it must begin
        /// with "&amp;".
        /// </summary>
        private static XElement GetBookings(string room, string day, string extra = "")
        {
            return Site.Api("command=get_bookings&" + room + "&range_start_date=" + day + "&range_start_time=000000&range_end_date=" + day + "&range_end_time=235959" + extra);
        }

        private static XElement[] Bookings(XElement result)
        {
            // Matching on LocalName at any depth finds booking elements whatever namespace or
            // nesting the answer uses.
            return result.Descendants().Where(e => e.Name.LocalName == "booking").ToArray();
        }

        /// <summary>
        /// Start and end always fall on the same day; extra carries optional fields such as purpose
        /// or host and must begin with "&amp;".
        /// </summary>
        private static XElement Add(string room, string day, string start, string end, string extra = "")
        {
            return Site.Api("command=add_booking&" + room + "&start_date=" + day + "&start_time=" + start + "&end_date=" + day + "&end_time=" + end + extra);
        }

        /// <summary>
        /// Flattens each attendee to "role | status | name | email | phone" so a whole list can be
        /// compared in one assertion; a missing role or status attribute makes Value throw a
        /// NullReferenceException.
        /// </summary>
        private static string[] Attendees(XElement booking)
        {
            return booking.Descendants().Where(e => e.Name.LocalName == "attendee")
                .Select(a => string.Join(" | ", a.Attribute("role").Value, a.Attribute("status").Value, Site.Find(a, "name"), Site.Find(a, "email"), Site.Find(a, "phone")))
                .ToArray();
        }

        [Fact]
        public void GetBookingsListsTheSeededMeetingWithTheOrganisersAttendees()
        {
            // The boardroom's seeded meeting is picked out by purpose, so bookings that other
            // tests add to the same day don't break Single.
            var result = GetBookings(Board, "20300304");
            var booking = Bookings(result).Single(b => Site.Find(b, "purpose") == "Quarterly planning");
            // The meeting is seeded at 09:00 UTC and the API answers in local time, so on a
            // machine at UTC+1 the expected start is "20300304 100000" and the end "20300304
            // 110000".
            var start = new DateTime(2030, 3, 4, 9, 0, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal("0", Site.Code(result));
            Assert.Equal("Quarterly planning", Site.Find(booking, "purpose"));
            Assert.Equal(start.ToString("yyyyMMdd HHmmss"), Site.Find(booking, "start_date") + " " + Site.Find(booking, "start_time"));
            Assert.Equal(start.AddHours(1).ToString("yyyyMMdd HHmmss"), Site.Find(booking, "end_date") + " " + Site.Find(booking, "end_time"));
            Assert.Equal("no", booking.Attribute("confidential").Value);
            Assert.Equal("N N N", Site.Find(booking, "repetition") + " " + Site.Find(booking, "is_impromptu") + " " + Site.Find(booking, "is_meetingstarted"));
            Assert.Matches("^[A-Za-z0-9_.-]+$", booking.Attribute("booking_id").Value);
            // Assert.Equal compares the arrays in order, so the attendees must come back in this
            // order, with the host last.
            Assert.Equal(new[]
            {
                "attendee | tentative | Carol Chen | carol.chen@contoso.example | +1 555 0103",
                "attendee | accepted | Bob Baker | bob.baker@contoso.example | +1 555 0102",
                "host | noresponse | Alice Archer | alice.archer@contoso.example | +1 555 0101"
            }, Attendees(booking));

            // With an Eastern time zone the same 09:00 UTC start, shifted back five hours, reads
            // 04:00, which gives "040000".
            var eastern = Bookings(GetBookings(Board, "20300304", "&time_zone=" + Uri.EscapeDataString("(GMT-05:00) Eastern Time (US & Canada)"))).Single(b => Site.Find(b, "purpose") == "Quarterly planning");
            Assert.Equal("040000", Site.Find(eastern, "start_time"));
            // Nothing is seeded for the huddle room on this day and no other test books it then,
            // so the list must be empty.
            Assert.Empty(Bookings(GetBookings(Huddle, "20300304")));
        }

        [Fact]
        public void AddBookingCreatesTheBookingAndRefusesAnOverlap()
        {
            // The host is given only by name, so the directory lookup must supply Bob Baker's
            // address and phone; impromptu=Y is expected back as is_impromptu.
            var booking = Bookings(Add(Huddle, "20300305", "100000", "110000", "&purpose=Standup&notes=Daily&host=Bob%20Baker&impromptu=Y")).Single();
            Assert.Equal("Standup Daily Y", Site.Find(booking, "purpose") + " " + Site.Find(booking, "notes") + " " + Site.Find(booking, "is_impromptu"));
            Assert.Equal(new[] { "host | accepted | Bob Baker | bob.baker@contoso.example | +1 555 0102" }, Attendees(booking));
            // Single also proves that this is the only booking for the huddle room on that day,
            // and that it is stored under the id returned by the add.
            Assert.Equal(booking.Attribute("booking_id").Value, Bookings(GetBookings(Huddle, "20300305")).Single().Attribute("booking_id").Value);

            // 10:30 to 11:30 overlaps the 10:00 to 11:00 standup, so the add is refused with 1200
            // and the next assertion checks that nothing was stored.
            var overlap = Add(Huddle, "20300305", "103000", "113000", "&purpose=Clash");
            Assert.Equal("1200", Site.Error(overlap));
            Assert.Single(Bookings(GetBookings(Huddle, "20300305")));
        }

        /// <summary>
        /// The Exchange stand-in's directory, answering slowly enough for two lookups to meet.
        /// </summary>
        private class SlowDirectory : IExchangeService
        {
            private readonly ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2010) { Url = new Uri("http://127.0.0.1:8411/EWS/Exchange.asmx"), Credentials = new WebCredentials("svc-rooms@contoso.example", "Room$Pass1") };
            /// <summary>
            /// Incremented from two threads, hence Interlocked in ResolveName.
            /// </summary>
            public int Lookups;

            public NameResolutionCollection ResolveName(string name, ResolveNameSearchLocation location, bool returnContactDetails)
            {
                Interlocked.Increment(ref Lookups);
                // Keeps the first lookup open for half a second, so the second thread asks for the
                // same name while the first call is still running.
                Thread.Sleep(500);
                return service.ResolveName(name, location, returnContactDetails);
            }

            /// <summary>
            /// Only ResolveName is needed; the other members throw, so the test fails loudly if the
            /// resolver calls anything else.
            /// </summary>
            public IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, CalendarView calendarView) { throw new NotSupportedException(); }
            public IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, ItemView itemView, SearchFilter searchFilter) { throw new NotSupportedException(); }
            public void LoadServiceObject(ServiceObject serviceObject, IEnumerable<PropertyDefinitionBase> additionalProperties = null) { throw new NotSupportedException(); }
            public void AutoDiscoverUrl() { throw new NotSupportedException(); }
            public void LoadAppointment(AppointmentWrapper appointmentWrapper, IEnumerable<PropertyDefinitionBase> additionalProperties = null) { throw new NotSupportedException(); }
            public AppointmentWrapper BindAppointment(ItemId itemId) { throw new NotSupportedException(); }
            public void SetEwsServerUrl(string ewsServerUrl) { throw new NotSupportedException(); }
        }

        [Fact]
        public void RequestsResolvingOneHostTogetherShareTheCachedLookup()
        {
            // Each thread builds its own resolver, so the single lookup expected below can come
            // only from a cache held outside the instances; clearing it first stops an entry left
            // by an earlier test from hiding the lookup.
            ExchangeNameResolver.ClearCache();
            var directory = new SlowDirectory();
            var hosts = new ExchangeUser[2];
            // Each lambda gets its own i from Select, so the two threads write to different slots
            // of hosts.
            var requests = Enumerable.Range(0, 2).Select(i => new Thread(() => hosts[i] = new ExchangeNameResolver(directory).ResolveName("Carol Chen"))).ToArray();
            Array.ForEach(requests, r => r.Start());
            Array.ForEach(requests, r => r.Join());

            // One lookup for two requests means the second waited for the first instead of asking
            // the directory again.
            Assert.Equal(1, directory.Lookups);
            Assert.All(hosts, host => Assert.Equal("carol.chen@contoso.example", host.Mailbox.Address));
        }

        [Fact]
        public void EditBookingChangesTheBookingButNotOntoAnother()
        {
            // Added to the boardroom on the same day as the seeded 09:00 UTC meeting, so that the
            // move below has something to collide with.
            var id = Bookings(Add(Board, "20300304", "110000", "120000", "&purpose=Review")).Single().Attribute("booking_id").Value;
            var edit = "command=edit_booking&" + Board + "&booking_id=" + id;

            // Extends the end to 12:30 and marks the meeting started; the answer is checked first,
            // then a fresh read proves the change was stored.
            var edited = Bookings(Site.Api(edit + "&new_end_date=20300304&new_end_time=123000&new_purpose=Long%20review&meeting_started=Y")).Single();
            Assert.Equal("123000 Long review Y", Site.Find(edited, "end_time") + " " + Site.Find(edited, "purpose") + " " + Site.Find(edited, "is_meetingstarted"));
            var stored = Bookings(GetBookings(Board, "20300304")).Single(b => b.Attribute("booking_id").Value == id);
            Assert.Equal("123000 Long review Y", Site.Find(stored, "end_time") + " " + Site.Find(stored, "purpose") + " " + Site.Find(stored, "is_meetingstarted"));

            // Moving the start to 09:30 UTC in local time puts the booking inside the seeded 09:00
            // to 10:00 UTC meeting, so the edit must be refused with 1200 and leave the stored
            // times at 11:00 to 12:30.
            var seeded = new DateTime(2030, 3, 4, 9, 30, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal("1200", Site.Error(Site.Api(edit + "&new_start_date=" + seeded.ToString("yyyyMMdd") + "&new_start_time=" + seeded.ToString("HHmmss"))));
            stored = Bookings(GetBookings(Board, "20300304")).Single(b => b.Attribute("booking_id").Value == id);
            Assert.Equal("110000 123000", Site.Find(stored, "start_time") + " " + Site.Find(stored, "end_time"));

            // An id that matches no booking gives 1300.
            Assert.Equal("1300", Site.Error(Site.Api("command=edit_booking&" + Board + "&booking_id=nosuchbooking&new_purpose=x")));
        }

        [Fact]
        public void DeleteBookingRemovesTheBookingOnce()
        {
            var id = Bookings(Add(Huddle, "20300307", "090000", "100000")).Single().Attribute("booking_id").Value;
            var delete = "command=delete_booking&" + Huddle + "&booking_id=" + id;
            // The first delete succeeds with result code 0; the second finds nothing and gives
            // 1300, so a booking is removed only once.
            Assert.Equal("0", Site.Code(Site.Api(delete)));
            Assert.Empty(Bookings(GetBookings(Huddle, "20300307")));
            Assert.Equal("1300", Site.Error(Site.Api(delete)));
        }

        [Fact]
        public void BadRequestsAnswerTheirErrorCodes()
        {
            // Missing range_end fields give 101, month 13 gives the date error 1100, and an
            // unknown room gives 103 for both reading and adding.
            Assert.Equal("101", Site.Error(Site.Api("command=get_bookings&" + Board + "&range_start_date=20300304&range_start_time=000000")));
            Assert.Equal("1100", Site.Error(GetBookings(Board, "20241333")));
            Assert.Equal("103", Site.Error(GetBookings("room_id=nowhere@contoso.example", "20300304")));
            Assert.Equal("103", Site.Error(Add("room_id=nowhere@contoso.example", "20300304", "120000", "130000")));
        }
    }
}
