/*
 * Plain settings bound from a connection-test request and passed to the connection tester.
 */
namespace ExchangeCloudConnector.Config
{
    public class ConnectionInfo
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string EwsServerUrl { get; set; }
        public bool EnableAutoDiscovery { get; set; }
    }
}
