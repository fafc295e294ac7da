using CargoExchangeEway.com.evlatec.Mail;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Threading;
using System.Web;

namespace CargoExchangeEway.Common
{
    public static class Base
    {
        /// <summary>
        /// Mails the admin a table of the failed call, as Filters/ExceptionMail does for an action.
        /// </summary>
        public static void ErrorMail(string subject, string apiName, string methodName, string payload, string exceptionMessage, string response)
        {
            string[] heads = { "Api Name", "Method Name", "Payload", "Exception Name", "Response" };
            string[] cells = { apiName, methodName, payload, exceptionMessage, response };
            string message = "<table width='80%'> <tr><td style='font-family: Verdana; font-size: 12px;'>Dear Admin ,<br/><br/></td></tr> <tr><td style='font-family: Verdana; font-size:12px;'>" + subject + "  </td></tr>  </table><br/>";
            message += "<table border='1' width='800px' cellpadding='5' cellsapcing='2' style='border-collapse:collapse; border:1px solid Darkgray;'>";
            message += "<tr bgcolor='#CEE3F6'>";
            foreach (string head in heads)
            {
                message += "<td style='font-size: 12px; border:1px solid Darkgray; font-family: Verdana;'>" + head + " </td>";
            }
            message += "</tr><tr>";
            foreach (string cell in cells)
            {
                message += "<td style='font-size: 12px;  border:1px solid Darkgray; font-family: Verdana;'> <font color='Black'> " + HttpUtility.HtmlEncode(cell) + " &nbsp; </font> </td>";
            }
            message += "</tr> </table>";

            new Mail_WebServices().MailSend(" Error Cargo Exchange  Alert<donotreply@alerts.example>", "admin@alerts.example", "", "", subject, message);
        }

        /// <summary>
        /// GSTIN_DESCP ("GSTIN>name") of the division's GSTINs whose bills are extended by the system.
        /// </summary>
        public static DataSet GetValidityGSTIN(string divisionCode, string autoExtend, operation oper)
        {
            return Table(oper, @"SELECT GSTIN || '>' || GSTIN_NAME AS GSTIN_DESCP FROM CORER.CM_GSTIN
                WHERE DIVISION_CODE = @division AND AUTO_EXTEND = @autoExtend ORDER BY GSTIN",
                Text("division", divisionCode), Text("autoExtend", autoExtend));
        }

        /// <summary>
        /// The GSTIN's bills waiting in CT_EXTEND_EWB_SYS whose validity ends today.
        /// </summary>
        public static DataSet GetEwayBill_PARTB_Data(string gstin, operation oper)
        {
            return Table(oper, @"SELECT EWB_NO, LORRY_REGIS_NO, FROM_LOCATION, FROM_STATE_CODE, KM, FROM_PINCODE, ADDRESS
                FROM CORER.CT_EXTEND_EWB_SYS
                WHERE EWB_GSTIN = @gstin AND UPD_DATE IS NULL AND CAST(EWB_VALID_DATE AS DATE) = CURRENT_DATE ORDER BY EWB_NO",
                Text("gstin", gstin));
        }

        /// <summary>
        /// POSTs to url; on an exception waits delayOnRetry and tries again, maxRetryAttempts times in all.
        /// </summary>
        public static void RetryOnException(int maxRetryAttempts, TimeSpan delayOnRetry, string url)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.PostAsync(url, null).Result.Dispose();
                    }
                    return;
                }
                catch (Exception)
                {
                    if (attempt >= maxRetryAttempts)
                    {
                        throw;
                    }
                    Thread.Sleep(delayOnRetry);
                }
            }
        }

        /// <summary>
        /// HTTP status codes on which the API's body is not its {success, error} JSON.
        /// </summary>
        public static List<int> GetStatusCode()
        {
            return new List<int> { 500, 501, 502, 503, 504 };
        }

        private static DataSet Table(operation oper, string sql, params NpgsqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(oper.ProcGetDataTable(sql, parameters));
            return ds;
        }

        private static NpgsqlParameter Text(string name, string value)
        {
            return new NpgsqlParameter(name, NpgsqlDbType.Varchar) { Value = value };
        }
    }
}
