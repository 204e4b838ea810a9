using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SOLRILIO.WEBAPI.Host;
using Xunit;

namespace MTUSDK.Tests
{
    /// <summary>
    /// The host program as it starts (Program.Main with the settings of this assembly's App.config), over HTTP on loopback
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// Console input that gives Program.Main its closing Enter only when the test is done
        /// </summary>
        private class EnterWhenDone : TextReader
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public override string ReadLine()
            {
                Done.Wait();
                return "";
            }
        }

        private static readonly MethodInfo Main = typeof(WebApiVELLATIAController).Assembly.GetType("SOLRILIO.WEBAPI.Host.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

        [Fact]
        public void ServesEveryRouteGroupWithCorsAndWithoutNullMembers()
        {
            Simulated.Device();
            var enter = new EnterWhenDone();
            System.Console.SetIn(enter);
            var host = new Thread(() => Main.Invoke(null, new object[] { new string[0] }));
            host.Start();
            try
            {
                var client = new HttpClient { BaseAddress = new System.Uri("http://localhost:9100/") };
                string health = null;
                for (int i = 0; i < 50 && health == null; i++)
                {
                    try
                    {
                        var request = new HttpRequestMessage(HttpMethod.Get, "api/vellatia/CheckHealth");
                        request.Headers.Add("Origin", "http://localhost:9100");
                        var answer = client.SendAsync(request).Result;
                        Assert.Equal("http://localhost:9100", string.Join(",", answer.Headers.GetValues("Access-Control-Allow-Origin")));
                        health = answer.Content.ReadAsStringAsync().Result;
                    }
                    catch (System.AggregateException)
                    {
                        Thread.Sleep(200);
                    }
                }
                Assert.Equal("[\"TelsaLio VELLATIA WEB API\",\"OK\"]", health);

                // CORS_ORIGIN names the origins whose pages may call the device API: no other page gets the header
                var foreign = new HttpRequestMessage(HttpMethod.Post, "api/solriliohost/RequestOperationStatus") { Content = new StringContent("{}", System.Text.Encoding.UTF8, "application/json") };
                foreign.Headers.Add("Origin", "http://example.org");
                Assert.False(client.SendAsync(foreign).Result.Headers.Contains("Access-Control-Allow-Origin"));

                // a path as api/help/MTUSDK documents it; null members are left out of the JSON
                var list = client.PostAsync("api/VELLATIA/RequestDeviceList", new StringContent("{}", System.Text.Encoding.UTF8, "application/json")).Result;
                Assert.Equal("{\"Devices\":[]}", list.Content.ReadAsStringAsync().Result);

                Assert.Contains("/api/solriliohost/RequestCardSwipe", client.GetStringAsync("api/help/MTPPSCRA").Result);
                Assert.Contains("/api/VELLATIA/RequestCardSwipe", client.GetStringAsync("api/help/MTUSDK").Result);

                var page = client.GetAsync("sample/index.html").Result;
                Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
                Assert.Contains("VELLATIA WEB API", page.Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("sample/missing.html").Result.StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("sample/..%2F" + "VELLATIA.WEBAPI.Host.exe.config").Result.StatusCode);
            }
            finally
            {
                enter.Done.Set();
                host.Join();
            }
        }

        [Fact]
        public void StartOnAPortInUseEndsWithTheFault()
        {
            var taken = new TcpListener(IPAddress.Any, 9100);
            taken.Start();
            try
            {
                System.Exception fault = null;
                var host = new Thread(() =>
                {
                    try
                    {
                        Main.Invoke(null, new object[] { new string[0] });
                    }
                    catch (TargetInvocationException e)
                    {
                        fault = e.InnerException;
                    }
                }) { IsBackground = true };
                host.Start();
                Assert.True(host.Join(20000), "the start is still retrying");
                Assert.NotNull(fault);
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void WebHostedConfigurationServesTheLibraryControllersWithCors()
        {
            // what Global.asax's WebApiApplication.Application_Start registers
            var config = new System.Web.Http.HttpConfiguration();
            MTUSDK.WEBAPI.WebApiConfig.Register(config);
            var client = new HttpClient(new System.Web.Http.HttpServer(config));
            System.Func<string, HttpResponseMessage> checkHealth = origin =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/vellatia/CheckHealth");
                request.Headers.Add("Origin", origin);
                return client.SendAsync(request).Result;
            };
            var answer = checkHealth("http://localhost:9100");
            Assert.Equal("http://localhost:9100", string.Join(",", answer.Headers.GetValues("Access-Control-Allow-Origin")));
            Assert.Equal("[\"TelsaLio VELLATIA WEB API\",\"OK\"]", answer.Content.ReadAsStringAsync().Result);
            Assert.False(checkHealth("http://example.org").Headers.Contains("Access-Control-Allow-Origin"));
        }
    }
}
