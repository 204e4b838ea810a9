// Stand-in for Microsoft.AspNet.WebApi.Cors (System.Web.Http.Cors.EnableCorsAttribute), written from this repo's callers only.
// Holds comma-separated origins / headers / methods ("*" = any); read by the handler that HttpConfiguration.EnableCors adds.
using System;
using System.Linq;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins; Headers = headers; Methods = methods;
        }

        public string Origins { get; }
        public string Headers { get; }
        public string Methods { get; }

        // Value for Access-Control-Allow-Origin, or null when the origin is not allowed.
        internal string AllowOrigin(string origin) =>
            IsAny(Origins) ? "*" : Split(Origins).Contains(origin, StringComparer.OrdinalIgnoreCase) ? origin : null;

        // "*" echoes what the preflight asked for; otherwise the configured list.
        internal string AllowHeaders(string requested) => IsAny(Headers) ? requested : string.Join(",", Split(Headers));
        internal string AllowMethods(string requested) => IsAny(Methods) ? requested : string.Join(",", Split(Methods));

        static bool IsAny(string v) => v != null && v.Trim() == "*";
        static string[] Split(string v) =>
            (v ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
    }
}
