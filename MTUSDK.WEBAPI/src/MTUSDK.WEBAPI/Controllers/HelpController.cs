/*
 * Serves OpenAPI JSON descriptions built with NSwag at request time, one action per described
 * controller. Each action sets a route template and title, generates a document for a single
 * controller type, and returns it as a 200 response. Nothing is cached, so the document is rebuilt
 * on every call.
 */
using NSwag.Generation.WebApi;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;

namespace MTUSDK.WEBAPI.Controllers
{
    public class HelpController : ApiController
    {
        [HttpGet]
        public async Task<HttpResponseMessage> MTUSDK()
        {
            // The {controller} placeholder lets the generator insert the described controller's
            // route name into each path.
            var settings = new WebApiOpenApiDocumentGeneratorSettings()
            {
                DefaultUrlTemplate = "api/{controller}/{action}/{id}",
                Title = "MTUSDK"
            };
            var generator = new WebApiOpenApiDocumentGenerator(settings);
            var document = await generator.GenerateForControllerAsync<VELLATIA.WEBAPI.Controllers.VELLATIAController>();
            var json = document.ToJson();
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new StringContent(json);
            // This replaces the text/plain media type that StringContent sets by default.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/json");
            return response;
        }
        [HttpGet]
        public async Task<HttpResponseMessage> MTPPSCRA()
        {
            // This path segment is fixed, so every described operation appears under
            // api/solriliohost whatever the controller's own name is.
            var settings = new WebApiOpenApiDocumentGeneratorSettings()
            {
                DefaultUrlTemplate = "api/solriliohost/{action}/{id}",
                Title = "MTPPSCRA"
            };
            var generator = new WebApiOpenApiDocumentGenerator(settings);
            var document = await generator.GenerateForControllerAsync<SOLRILIO.WEBAPI.Controllers.SOLRILIOController>();
            var json = document.ToJson();
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new StringContent(json);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/json");
            return response;
        }
    }
}
