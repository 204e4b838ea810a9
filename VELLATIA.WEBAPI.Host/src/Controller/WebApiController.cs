/*
 * Adds a help controller with no members of its own and a sample controller that returns a file
 * from the "Example" folder beside the host assembly as HTML, answering 404 for paths outside that
 * folder.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace SOLRILIO.WEBAPI.Host
{
    /// <summary>
    /// Derived Class must have Attribute for routing which will be controller name eg. WebAPIHelp
    /// as object Controller has default route while hosting
    /// eg. api/WebAPIHelp /Help/
    /// </summary>
    public class WebApiHelpController : MTUSDK.WEBAPI.Controllers.HelpController
    {
    }

    public class sampleController : ApiController
    {
        public HttpResponseMessage Get(string id)
        {
            try
            {
                HttpResponseMessage result = new HttpResponseMessage();
                string strBase = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.GetType().Assembly.Location), "Example"));
                string strPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(strBase, id));
                // One trailing separator is forced so a sibling such as "Example2\a.htm" fails the
                // prefix test, and an empty id, which resolves to the folder itself, is refused
                // too.
                string strBasePrefix = strBase.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                if (!strPath.StartsWith(strBasePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    return new HttpResponseMessage() { StatusCode = HttpStatusCode.NotFound };
                }
                result.Content = new ByteArrayContent(System.IO.File.ReadAllBytes(strPath));
                // The type is text/html whatever the file's extension.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html");
                return result;
            }
            catch (Exception ex)
            {
                // Missing files, invalid names and read errors all answer 404, the same as a path
                // outside the folder.
                return new HttpResponseMessage() { StatusCode = HttpStatusCode.NotFound };
            }
        }
    }
}
