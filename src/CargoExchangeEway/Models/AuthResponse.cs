/*
 * Plain data holders with no logic: an authentication reply, an error entry with a code and a
 * message, and an eway bill cancellation request with a bill number, a reason code and a remark.
 */
using System.Net.Http;

namespace CargoExchangeEway.Models
{
    public class Auth_Response
    {
        public string status_cd { get; set; }
        public string authtoken { get; set; }
        public string mssg { get; set; }
        public string data { get; set; }
        public string sek { get; set; }
        public string rek { get; set; }
        public string hmac { get; set; }
        public int status { get; set; }
        public string timestamp { get; set; }
        public string error { get; set; }
        public string errorCodes { get; set; }

    }

    public class error
    {
        public string errorCodes { get; set; }
        public string errorMsg { get; set; }

    }


    public class CancelEway
    {
        public string EwayBillNo { get; set; }
        public string cancelRsnCode { get; set; }
        public string cancelRmrk { get; set; }
    }
}
