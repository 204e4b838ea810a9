using MTUSDK.WEBAPI;
using System;
using System.Configuration;
using System.ServiceModel.Channels;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Filters;
using System.Web.Http.SelfHost;
using System.Web.Http.SelfHost.Channels;

namespace SOLRILIO.WEBAPI.Host
{
    class Program
    {
        /// <summary>
        /// Read Host configuration from settings
        /// </summary>
        private static String m_BaseAddress = ConfigurationManager.AppSettings["BASEADDRESS"];
        /// <summary>
        /// Each setting is read once, when the class is first used; a missing key gives null.
        /// </summary>
        private static String m_BaseProtocol = ConfigurationManager.AppSettings["PROTOCOL"];
        private static String m_CorsOrigin = ConfigurationManager.AppSettings["CORS_ORIGIN"]; // should be "*" for any origin or specific url to be accessd
        private static String m_CorsHeader = ConfigurationManager.AppSettings["CORS_HEADER"]; // should be "*" for any header or specific header asked by origin
        private static String m_CorsMethod = ConfigurationManager.AppSettings["CORS_METHOD"]; // should be "*" for any Http method or specific method eg "GET, POST"
        private static String m_EnableLog = ConfigurationManager.AppSettings["EnableLog"]; // should be true or false

        private static void Main(string[] args)
        {
            // Application could be either hosted on HTTP or HTTPS
            // Default is HTTP
            var config = new HttpSelfHostConfiguration("http://localhost:9000");

            //Set Protocol
            if (m_BaseProtocol != null)
            {
                // HTTPS in any casing picks the transport-secured configuration. Any other value
                // is used as the scheme as given.
                if (m_BaseProtocol.ToUpper().Equals("HTTPS"))
                {
                    config = new MyHttpsSelfHostConfiguration(m_BaseProtocol + "://" + m_BaseAddress);
                }
                else
                {
                    config = new HttpSelfHostConfiguration(m_BaseProtocol + "://" + m_BaseAddress);
                }
            }

            // Under Mono every pending receive keeps a thread-pool thread blocked: the default of 100 per processor
            // starves the pool (seconds a request, and no answer at all after about a hundred requests)
            config.MaxConcurrentRequests = 8;

            // Add IgnoreNullValueFilter on Global Scope
            // so that attribute [IgnoreNullValueFilter] is not required on each Controller
            config.Filters.Add(new IgnoreNullValueFilter());

            bool bEnableLog = false;

            // A missing or unparsable EnableLog leaves logging off; "True" and "true" both turn it
            // on.
            bool.TryParse(m_EnableLog, out bEnableLog);
            
            Logger.EnableLogToFile = bEnableLog;


            // Turn on Cors
            var corsattr = new EnableCorsAttribute(m_CorsOrigin, m_CorsHeader, m_CorsMethod);
            config.EnableCors(corsattr);

            // Register api routes
            config.Routes.MapHttpRoute(
                name: "SOLRILIO",
                routeTemplate: "api/solriliohost/{action}/{id}",
                defaults: new { controller = "WebApiPPSCRA", id = RouteParameter.Optional }
            );

            // Register Dynamic routes
            config.Routes.MapHttpRoute(
                name: "VELLATIA",
                routeTemplate: "api/vellatia/{action}/{id}",
                defaults: new { controller = "WebApiVELLATIA", id = RouteParameter.Optional }
            );

            // Register Help routes
            config.Routes.MapHttpRoute(
                name: "Help",
                routeTemplate: "api/help/{action}/{id}",
                defaults: new { controller = "WebApiHelp", id = RouteParameter.Optional }
            );

            // This template has no {action}, so the HTTP verb chooses the action. With no default,
            // id must be in the path.
            config.Routes.MapHttpRoute(
                name: "Sample",
                routeTemplate: "sample/{id}",
                defaults: new { controller = "sample" }
            );


            // Create & start server
            // Under Mono, opening now and then faults (NullReferenceException in HttpSelfHostServer.BeginAcceptChannel)
            // and leaves the listener bound: close that server and open a new one on the same configuration.
            // Any other fault lasts (the port in use, no right to bind the address): it is thrown, and the program ends.
            var server = new HttpSelfHostServer(config);
            while (server.OpenAsync().ContinueWith(open =>
            {
                Exception fault = open.Exception?.GetBaseException();
                if (fault != null && !(fault is NullReferenceException))
                {
                    throw fault;
                }
                // This is true only for a NullReferenceException, since other faults are thrown
                // above and reach the caller through Result, wrapped in an AggregateException.
                return open.IsFaulted;
            }).Result)
            {
                server.CloseAsync().Wait();
                server.Dispose();
                server = new HttpSelfHostServer(config);
            }
            using (server)
            {

                Console.WriteLine("Host Started At:" + m_BaseProtocol + "://" + m_BaseAddress);

                // The host runs until a line is read. If input is already at its end, ReadLine
                // returns null at once and the server is disposed.
                Console.ReadLine();
            }
        }
    }

    internal class MyHttpsSelfHostConfiguration : HttpSelfHostConfiguration
    {
        public MyHttpsSelfHostConfiguration(string baseAddress) : base(baseAddress)
        {
        }

        public MyHttpsSelfHostConfiguration(Uri baseAddress) : base(baseAddress)
        {
        }

        /// <summary>
        /// Called when the server builds its binding; Transport mode makes the listener require
        /// TLS.
        /// </summary>
        protected override BindingParameterCollection OnConfigureBinding(HttpBinding httpBinding)
        {
            // enable https
            httpBinding.Security.Mode = HttpBindingSecurityMode.Transport;
            return base.OnConfigureBinding(httpBinding);
        }
    }
}
