<%@ Application Inherits="ExchangeCloudConnector.MvcApplication" Language="C#" %>
