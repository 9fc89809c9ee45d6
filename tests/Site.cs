using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;

namespace ExchangeCloudConnector.Tests
{
    /// <summary>
    /// The connector as scripts/start hosts it, with the Exchange stand-in behind it.
    /// </summary>
    public static class Site
    {
        public const string Url = "http://127.0.0.1:8410";
        public static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Site.config");
        private static readonly XNamespace Kwe = "http://www.eltafen.com/kwe/1.0/";
        private static readonly XNamespace Rb = "http://www.eltafen.com/rb/1.0/";
        private static readonly HttpClient Client = new HttpClient();

        public static string Get(string path)
        {
            return Client.GetStringAsync(Url + path).Result;
        }

        public static HttpResponseMessage Post(string path, string form)
        {
            return Client.PostAsync(Url + path, new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
        }

        public static XElement Api(string query)
        {
            return XElement.Parse(Get("/api?" + query));
        }

        public static string Code(XElement result)
        {
            return (string)result.Element(Kwe + "result_code");
        }

        public static string Error(XElement result)
        {
            return (string)result.Element(Rb + "result_code");
        }

        public static string Find(XElement result, string name)
        {
            return result.Descendants().Where(e => e.Name.LocalName == name).Select(e => e.Value).FirstOrDefault();
        }

        /// <summary>
        /// Writes Site.config and touches Web.config, which restarts the site as the README says.
        /// </summary>
        public static void PutConfigInPlace(string config)
        {
            File.WriteAllText(ConfigPath, config);
            File.SetLastWriteTimeUtc(Path.Combine(Path.GetDirectoryName(ConfigPath), "Web.config"), DateTime.UtcNow);
        }

        public static void WaitForAdminPageShowing(string text)
        {
            for (var i = 0; i < 120; i++)
            {
                try
                {
                    if (Get("/admin").Contains(text))
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                    // The site answers with an error while it restarts.
                }
                Thread.Sleep(1000);
            }
        }
    }

    /// <summary>
    /// A demo Site.config made by POST /admin with Use Demo ticked, as a user makes it, in place
    /// for the tests of one class; the shipped Site.config is put back afterwards.
    /// </summary>
    public class DemoSite : IDisposable
    {
        private readonly string shipped = File.ReadAllText(Site.ConfigPath);

        public DemoSite()
        {
            var download = Site.Post("/admin", "UseDemo=true&EnableAutodiscovery=false").Content.ReadAsStringAsync().Result;
            Site.PutConfigInPlace(download);
            Site.WaitForAdminPageShowing("Demo -- 90 days remaining");
        }

        public void Dispose()
        {
            Site.PutConfigInPlace(shipped);
            Site.WaitForAdminPageShowing("Unlicensed");
        }
    }
}
