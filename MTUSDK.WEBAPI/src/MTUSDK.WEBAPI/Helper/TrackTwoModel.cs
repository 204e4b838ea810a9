/*
 * Holds five string values for a track two record; it does no parsing or checking of its own.
 */
namespace MTUSDK.WEBAPI.Helper
{
    public class TrackTwoModel
    {

        public string PAN { get; set; }
        public string ExpirationDate { get; set; }
        public string ServiceCode { get; set; }
        public string DiscretionaryData { get; set; }
        public string SourceString { get; set; }
    }
}
