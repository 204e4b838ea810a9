/*
 * Starts the Web API application. It reads the EnableLog setting to turn file logging on or off,
 * then registers the Web API configuration.
 */
using System.Configuration;
using System.Web;
using System.Web.Http;

namespace MTUSDK.WEBAPI
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            // TryParse sets the flag to false when the setting is missing or is not a boolean.
            bool.TryParse(ConfigurationManager.AppSettings["EnableLog"], out Logger.EnableLogToFile);
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
