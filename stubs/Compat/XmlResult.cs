// Stand-in for MvcContrib's XmlResult: writes the object with XmlSerializer as text/xml.
using System.Web.Mvc;
using System.Xml.Serialization;

namespace MvcContrib.ActionResults
{
    public class XmlResult : ActionResult
    {
        private readonly object objectToSerialize;

        public XmlResult(object objectToSerialize)
        {
            this.objectToSerialize = objectToSerialize;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            var response = context.HttpContext.Response;
            response.ContentType = "text/xml";
            // A null object throws here, unlike MvcContrib, which then writes nothing.
            new XmlSerializer(objectToSerialize.GetType()).Serialize(response.Output, objectToSerialize);
        }
    }
}
