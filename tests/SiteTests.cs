/*
 * Exercises the connector's web site end to end through the Site helper: XML API commands, the
 * admin page, the admin form post, and the JSON endpoints for licence keys and connection tests.
 * XML answers are read through Site.Code, Site.Find and Site.Error, and other answers are compared
 * as raw text. Parallel test runs are turned off for the whole assembly, so the tests reach the
 * site one at a time.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ExchangeCloudConnector.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExchangeCloudConnector.Tests
{
    public class SiteTests
    {
        private const string Tokyo = "(GMT+09:00) Tokyo";

        /// <summary>
        /// Joins the result's date and time fields into one yyyyMMddHHmmss stamp, so "20300304"
        /// plus "120000" parses as 4 March 2030 12:00:00, using invariant culture.
        /// </summary>
        private static DateTime When(XElement result)
        {
            return DateTime.ParseExact(Site.Find(result, "date") + Site.Find(result, "time"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void AboutConnectorNamesTheConnectorInTheAskedZone()
        {
            var plain = Site.Api("command=about_connector");
            var tokyo = Site.Api("command=about_connector&time_zone=" + Uri.EscapeDataString(Tokyo));
            Assert.Equal("0", Site.Code(plain));
            Assert.Equal("RoomWizard Exchange Online Connector", Site.Find(plain, "name"));
            Assert.Equal("RW_ExchangeOnline_1.1.12", Site.Find(plain, "short"));
            Assert.Equal("1.1.12", Site.Find(plain, "version"));
            // The Tokyo answer should lead the plain one by nine hours minus the machine's current
            // UTC offset, which treats the plain answer as local time. On a UTC+1 machine, a Tokyo
            // reply eight hours ahead leaves a shift near zero. Two seconds either way is allowed
            // because the two requests run at slightly different moments.
            var shift = When(tokyo) - When(plain) - (TimeSpan.FromHours(9) - TimeZoneInfo.Local.GetUtcOffset(DateTime.Now));
            Assert.InRange(shift, TimeSpan.FromSeconds(-2), TimeSpan.FromSeconds(2));

            // A zone name the site does not know is expected to give result code 1.
            Assert.Equal("1", Site.Code(Site.Api("command=about_connector&time_zone=Atlantis")));
        }

        [Fact]
        public void UnknownCommandsAndPathsAnswerCommandNotFound()
        {
            // An unknown command, an empty query and an unknown path must all give code 2 with
            // error 100.
            foreach (var result in new[] { Site.Api("command=nope"), Site.Api(""), XElement.Parse(Site.Get("/nosuch/path")) })
            {
                Assert.Equal("2", Site.Code(result));
                Assert.Equal("100", Site.Error(result));
            }
        }

        [Fact]
        public void BookingCommandsNeedALicenceOrDemo()
        {
            // Each booking command has otherwise complete parameters, so each is expected to stop
            // at the licence check and report "License Key Invalid".
            foreach (var query in new[]
            {
                "command=get_bookings&room_id=boardroom@contoso.example&range_start_date=20300304&range_start_time=000000&range_end_date=20300305&range_end_time=000000",
                "command=add_booking&room_id=boardroom@contoso.example&start_date=20300304&start_time=120000&end_date=20300304&end_time=130000",
                "command=edit_booking&room_id=boardroom@contoso.example&booking_id=abc&new_purpose=x",
                "command=delete_booking&room_id=boardroom@contoso.example&booking_id=abc"
            })
            {
                Assert.Equal("License Key Invalid", Site.Find(Site.Api(query), "information"));
            }
        }

        [Fact]
        public void AdminPageShowsTheCurrentSettingsAndTheForm()
        {
            var page = Site.Get("/admin");
            Assert.Contains("svc-rooms@contoso.example", page);
            Assert.Contains("Unlicensed", page);
            Assert.Contains("1.1.12", page);
            Assert.Contains("Use Demo (90 days)", page);
            Assert.Contains("testConnection()", page);
        }

        [Fact]
        public void AdminPostDownloadsSiteConfigWithTheEnteredValues()
        {
            // The posted username is empty, yet the downloaded config keeps the current username,
            // while the password and the demo choice take the entered values.
            var response = Site.Post("/admin", "Username=&Password=NewPass2&UseDemo=true&EnableAutodiscovery=false");
            Assert.Equal("Site.config", response.Content.Headers.ContentDisposition.FileName);
            var config = XElement.Parse(response.Content.ReadAsStringAsync().Result);
            var encryption = new EncryptionHelper();
            Assert.Equal("svc-rooms@contoso.example", (string)config.Attribute("username"));
            Assert.Equal("NewPass2", encryption.Decrypt((string)config.Attribute("password")));
            // The demo key decrypts to today's date as MMddyyyy, for example 03042030 for 4 March
            // 2030.
            Assert.Equal(DateTime.Today.ToString("MMddyyyy"), encryption.Decrypt((string)config.Attribute("demoKey")));
        }

        [Fact]
        public void LicenceKeyCheckRefusesKeys()
        {
            // A key in the usual grouped form and an empty key both get the same Not Valid JSON.
            Assert.Equal("{\"Result\":\"Not Valid\"}", Site.Get("/Admin/ValidateLicenseKey?licenseKey=ABCDE-12345-FGHIJ"));
            Assert.Equal("{\"Result\":\"Not Valid\"}", Site.Get("/Admin/ValidateLicenseKey?licenseKey="));
        }

        [Fact]
        public void ConnectionTestReportsEachOutcome()
        {
            // The three calls share the user and server and change only the password and the
            // autodiscovery flag. The right password gives true, a wrong one gives a request
            // failure, and turning autodiscovery on gives an autodiscovery failure even with the
            // right password. %24 is a URL-escaped dollar sign.
            const string test = "/Admin/TestConnection?Username=svc-rooms@contoso.example&EwsServerUrl=http://127.0.0.1:8411/EWS/Exchange.asmx";
            Assert.Equal("{\"Result\":true}", Site.Get(test + "&Password=Room%24Pass1&EnableAutoDiscovery=false"));
            Assert.Equal("{\"Result\":false,\"Message\":\"Request for data failed.\"}", Site.Get(test + "&Password=wrong&EnableAutoDiscovery=false"));
            Assert.Equal("{\"Result\":false,\"Message\":\"Autodiscovery failed.\"}", Site.Get(test + "&Password=Room%24Pass1&EnableAutoDiscovery=true"));
        }
    }
}
