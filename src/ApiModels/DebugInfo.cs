/*
 * Optional diagnostic block attached to error results. Its four properties serialize as command,
 * method, information and description elements.
 */
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
	public class DebugInfo
	{
		[XmlElement(ElementName = "command")]
		public string Command { get; set; }

		[XmlElement(ElementName = "method")]
		public string Method { get; set; }

		[XmlElement(ElementName = "information")]
		public string Info { get; set; }

		[XmlElement(ElementName = "description")]
		public string Desc { get; set; }
	}
}
