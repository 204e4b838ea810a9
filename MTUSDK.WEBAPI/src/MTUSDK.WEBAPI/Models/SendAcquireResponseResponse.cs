/*
 * Empty response type whose only member is a parameterless constructor.
 */
using SOLRILIO.WEBAPI;

namespace MTUSDK.WEBAPI.Models
{
    public class SendAcquireResponseResponse
    {
       
        public SendAcquireResponseResponse() { }
    }
}
