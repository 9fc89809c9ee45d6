/*
 * The root shared by every reply: a result element in the result namespace with date, time and
 * result_code. It declares both namespace prefixes, so derived results can place elements in the
 * booking namespace under a readable prefix.
 */
using System.Xml.Serialization;

namespace ExchangeCloudConnector.ApiModels
{
    [XmlRoot(ElementName = "result", Namespace = RESULT_NAMESPACE_URI)]
    public class ResultBase
    {
        public const string RESULT_NAMESPACE_URI = "http://www.eltafen.com/kwe/1.0/";
        public const string RESULT_NAMESPACE = "kwe";

        public const string BOOKING_NAMESPACE_URI = "http://www.eltafen.com/rb/1.0/";
        public const string BOOKING_NAMESPACE = "rb";

        /// <summary>
        /// The XmlNamespaceDeclarations field tells the serializer which prefixes to declare on the
        /// root element.
        /// </summary>
        [XmlNamespaceDeclarations] public XmlSerializerNamespaces xmlns;

        /// <summary>
        /// Derived result constructors always run this base constructor, so every reply declares
        /// both prefixes.
        /// </summary>
        public ResultBase()
        {
            xmlns = new XmlSerializerNamespaces();
            xmlns.Add(RESULT_NAMESPACE, RESULT_NAMESPACE_URI);
            xmlns.Add(BOOKING_NAMESPACE, BOOKING_NAMESPACE_URI);
        }

        /// <summary>
        /// These elements have no namespace of their own and therefore inherit the root's result
        /// namespace.
        /// </summary>
        [XmlElement(ElementName = "date")]
        public string Date { get; set; }

        [XmlElement(ElementName = "time")]
        public string Time { get; set; }

        /// <summary>
        /// Nullable, so a result whose code was never set has no base result_code element.
        /// </summary>
        [XmlElement(ElementName = "result_code")]
        public ApiStatusCode? ResultCode { get; set; }
    }
}
