/*
 * Builds the reply that describes this connector: a result with an Ok code, the current date and
 * time formatted for the given time zone, and a nested connector element carrying the name, short
 * name and version constants.
 */
using System;
using System.Xml.Serialization;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.ApiModels
{
    [XmlRoot(ElementName = "result", Namespace = RESULT_NAMESPACE_URI)]
    public class AboutResult : ResultBase
    {
        /// <summary>
        /// Format for the short name; the version string fills {0}.
        /// </summary>
        public const string SHORT_NAME_FORMAT = "RW_ExchangeOnline_{0}";
        public const string VERSION = "1.1.12";
        public const string NAME = "RoomWizard Exchange Online Connector";

        [XmlElement(ElementName = "connector")]
        public Connector Connector { get; set; }

        /// <summary>
        /// Both the date and the time come from the same DateTime.Now reading. With one reading
        /// they cannot disagree across midnight, which could happen if each field read the clock
        /// separately.
        /// </summary>
        public static AboutResult Current(string timeZone)
        {
            var date = DateTime.Now;

            return new AboutResult
                       {
                           ResultCode = ApiStatusCode.Ok,
                           Date = DateHelper.RoomWizardDate(date, timeZone),
                           Time = DateHelper.RoomWizardTime(date, timeZone),
                           Connector =
                               new Connector
                                   {
                                       Name = NAME,
                                       Version = VERSION,
                                       ShortName = string.Format(SHORT_NAME_FORMAT, VERSION)
                                   }
                       };
        }
    }

    /// <summary>
    /// Serialized as the connector element, with name, short and version child elements in that
    /// order.
    /// </summary>
    public class Connector
    {
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "short")]
        public string ShortName { get; set; }

        [XmlElement(ElementName = "version")]
        public string Version { get; set; }
    }
}
