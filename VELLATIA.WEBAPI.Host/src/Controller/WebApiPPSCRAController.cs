using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace SOLRILIO.WEBAPI.Host
{
    /// <summary>
    /// Derived Class must have Attribute for routing which will be controller name eg. WebAPIPPSCRA
    /// as object Controller has default route while hosting
    /// eg. api/WebAPIPPSCRA /SOLRILIO/
    /// </summary>
    public class WebApiPPSCRAController : SOLRILIO.WEBAPI.Controllers.SOLRILIOController
    {
    }
}
