using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using MTUSDK.WEBAPI;

namespace SOLRILIO.WEBAPI.Host
{
    /// <summary>
    /// Derived Class must have Attribute for routing which will be controller name eg. WebAPIMTUSDK
    /// as object Controller has default route while hosting
    /// eg. api/WebAPIMTUSDK /VELLATIA/
    /// </summary>
    public class WebApiVELLATIAController : VELLATIA.WEBAPI.Controllers.VELLATIAController
    {
    }
}
