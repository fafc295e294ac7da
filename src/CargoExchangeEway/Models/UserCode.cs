/*
 * Reply shapes for user-code checks, validation and vehicle updates; UserError and Validation
 * share one layout, a status flag plus a code and message.
 */
using System.Web;

namespace CargoExchangeEway.Models
{
    #region User Code
    public class UserError
    {
        public bool status;
        public UserMessage message { get; set; }

    }

    public class UserMessage
    {
        public int code { get; set; }
        public string message { get; set; }
    }
    #endregion

    #region Validation
    public class Validation
    {
        /// <summary>
        /// status is a public field while message is a property, as in UserError.
        /// </summary>
        public bool status;
        public Message message { get; set; }
    }

    public class Message
    {
        public int code { get; set; }
        public string message { get; set; }
    }
    #endregion

    #region VehicleUpdate

    public class Veh_Upd_resp
    {
        public string vehUpdDate { get; set; }
        public string validUpto { get; set; }
    }
    #endregion
}
