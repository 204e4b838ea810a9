// Stand-in for NSwag.Generation.WebApi (WebApiOpenApiDocumentGeneratorSettings / WebApiOpenApiDocumentGenerator),
// written from this repo's callers only: a Swagger 2.0 document for one Web API 2 controller, schemas via NJsonSchema.
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using Namotion.Reflection;
using NJsonSchema;
using NJsonSchema.Generation;
using NJsonSchema.NewtonsoftJson.Generation;

namespace NSwag.Generation.WebApi
{
    public class WebApiOpenApiDocumentGeneratorSettings
    {
        public string DefaultUrlTemplate { get; set; } = "api/{controller}/{id}";
        public string Title { get; set; } = "Web API Swagger specification";
    }

    public class WebApiOpenApiDocumentGenerator
    {
        static readonly string[] VerbPrefixes = { "GET", "POST", "PUT", "DELETE", "HEAD", "OPTIONS", "PATCH" };
        readonly WebApiOpenApiDocumentGeneratorSettings _settings;

        public WebApiOpenApiDocumentGenerator(WebApiOpenApiDocumentGeneratorSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public Task<OpenApiDocument> GenerateForControllerAsync<TController>() => Task.FromResult(Generate(typeof(TController)));

        OpenApiDocument Generate(Type controllerType)
        {
            var document = new OpenApiDocument { SchemaType = SchemaType.Swagger2 };
            document.Info.Title = _settings.Title;
            document.Info.Version = "1.0.0";
            document.Consumes = new[] { "application/json" };
            document.Produces = new[] { "application/json" };

            var schemaSettings = new NewtonsoftJsonSchemaGeneratorSettings { SchemaType = SchemaType.Swagger2 };
            var generator = new JsonSchemaGenerator(schemaSettings);
            var resolver = new OpenApiSchemaResolver(document, schemaSettings); // puts referenced types into document.Definitions

            string controllerName = Regex.Replace(controllerType.Name, "Controller$", "");
            foreach (MethodInfo method in controllerType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!IsAction(method)) continue;
                string actionName = method.GetCustomAttribute<ActionNameAttribute>()?.Name ?? method.Name;
                // The path comes only from DefaultUrlTemplate, and Route or RoutePrefix attributes
                // are not read, unlike NSwag, which builds paths from attribute routes.
                string path = BuildPath(controllerName, actionName);
                string verb = VerbOf(method);

                if (!document.Paths.TryGetValue(path, out OpenApiPathItem item))
                    document.Paths[path] = item = new OpenApiPathItem();
                if (item.ContainsKey(verb)) continue; // overload on the same route and verb: keep the first

                var operation = new OpenApiOperation { OperationId = controllerName + "_" + actionName };
                operation.Tags.Add(controllerName);
                foreach (ParameterInfo p in method.GetParameters())
                    AddParameter(operation, p, generator, resolver);
                operation.Responses["200"] = new OpenApiResponse { Description = "", Schema = ResponseSchema(method.ReturnType, generator, resolver) };
                item[verb] = operation;
            }
            return document;
        }

        static bool IsAction(MethodInfo m)
        {
            if (m.IsSpecialName || m.ContainsGenericParameters || m.IsDefined(typeof(NonActionAttribute), true)) return false;
            Type declaredOn = m.GetBaseDefinition().DeclaringType;
            return !declaredOn.IsAssignableFrom(typeof(ApiController)); // drops ApiController's and object's own members
        }

        string BuildPath(string controller, string action)
        {
            string t = _settings.DefaultUrlTemplate ?? "";
            t = Regex.Replace(t, @"\{controller\}", controller, RegexOptions.IgnoreCase);
            t = Regex.Replace(t, @"\{action\}", action, RegexOptions.IgnoreCase);
            // Every placeholder left after the controller and action swaps is cut along with its
            // slash, so OrdersController under api/{controller}/{id} gives /api/Orders; NSwag
            // keeps route placeholders in the path instead.
            t = Regex.Replace(t, @"/?\{[^}]*\}", ""); // optional segments such as {id} are left out
            return "/" + t.Trim('/');
        }

        static string VerbOf(MethodInfo m)
        {
            HttpMethod declared = m.GetCustomAttributes(true).OfType<IActionHttpMethodProvider>()
                                   .SelectMany(p => p.HttpMethods).FirstOrDefault();
            if (declared != null) return declared.Method.ToLowerInvariant();
            string prefix = VerbPrefixes.FirstOrDefault(v => m.Name.StartsWith(v, StringComparison.OrdinalIgnoreCase));
            return (prefix ?? "POST").ToLowerInvariant(); // Web API's default for unprefixed actions
        }

        static void AddParameter(OpenApiOperation operation, ParameterInfo p, JsonSchemaGenerator generator, JsonSchemaResolver resolver)
        {
            Type t = p.ParameterType;
            if (t == typeof(CancellationToken) || t == typeof(HttpRequestMessage)) return;
            bool body = p.IsDefined(typeof(FromBodyAttribute), true) || (!IsSimple(t) && !p.IsDefined(typeof(FromUriAttribute), true));
            var parameter = new OpenApiParameter { Name = p.Name, IsRequired = body || !p.IsOptional };
            if (body)
            {
                parameter.Kind = OpenApiParameterKind.Body;
                parameter.Schema = generator.GenerateWithReference<JsonSchema>(t.ToContextualType(), resolver);
            }
            else
            {
                // Every parameter not sent in the body is described as a query parameter, since
                // the path never carries placeholders; NSwag gives route parameters the path kind.
                parameter.Kind = OpenApiParameterKind.Query;
                generator.Generate(parameter, t.ToContextualType(), resolver);
            }
            operation.Parameters.Add(parameter);
        }

        static JsonSchema ResponseSchema(Type t, JsonSchemaGenerator generator, JsonSchemaResolver resolver)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Task<>)) t = t.GetGenericArguments()[0];
            if (t == typeof(void) || t == typeof(Task) || typeof(HttpResponseMessage).IsAssignableFrom(t) || typeof(IHttpActionResult).IsAssignableFrom(t))
                return null; // no declared body type
            return generator.GenerateWithReference<JsonSchema>(t.ToContextualType(), resolver);
        }

        static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                || t == typeof(DateTimeOffset) || t == typeof(Guid) || t == typeof(TimeSpan) || t == typeof(Uri);
        }
    }
}
