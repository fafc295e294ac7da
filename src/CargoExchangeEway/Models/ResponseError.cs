/*
 * Response shapes: a success flag with an error message, and transporter details tied to one e-way
 * bill number.
 */
using System.Web;

namespace CargoExchangeEway.Models
{
    public class ResponseError
    {
        public bool success { get; set; }

        public Error error { get; set; }

        /// <summary>
        /// This nested Error hides the namespace-level Error inside ResponseError.
        /// </summary>
        public class Error
        {
            public string message { get; set; }
        }
    }

    public class UserDetails
    {
        public string transporterId { get; set; }
        public string transporterName { get; set; }
        public string EwayBillNo { get; set; }
        public string transUpdateDate { get; set; }
    }

}
