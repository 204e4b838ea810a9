/*
 * An action filter that makes the JSON formatter leave out members whose value is null in
 * serialized responses.
 */
using Newtonsoft.Json;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http.Filters;

namespace MTUSDK.WEBAPI
{
    public class IgnoreNullValueFilter : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            // This changes the formatter settings of the configuration the request runs under, not
            // a per-response copy, so the setting stays in force for later responses as well.
            actionExecutedContext.ActionContext.RequestContext.Configuration.Formatters.JsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            base.OnActionExecuted(actionExecutedContext);
        }
    }
}
