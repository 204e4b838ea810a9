using System.Configuration;
using System.Web.Http;
using System.Web.Http.Cors;

namespace MTUSDK.WEBAPI
{
    /// <summary>
    /// The route includes {action}, so the URL segment picks the controller method rather than the
    /// HTTP verb. CORS origins, headers and methods are read from appSettings.
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// Registers the filters, CORS policy and route of the web hosted API
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            // Add IgnoreNullValueFilter on Global Scope
            config.Filters.Add(new IgnoreNullValueFilter());

            // Turn on Cors
            config.EnableCors(new EnableCorsAttribute(ConfigurationManager.AppSettings["CORS_ORIGIN"], ConfigurationManager.AppSettings["CORS_HEADER"], ConfigurationManager.AppSettings["CORS_METHOD"]));

            // Register api routes
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
