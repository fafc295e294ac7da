/*
 * Turns an action's unhandled exception into an HTML error mail and a 400 reply. OnException
 * rereads the request body and builds a one-row table of body, controller, action and exception
 * message. It sends the table through Mail_WebServices.MailSend, then replaces the response with a
 * Validation whose message carries code 500.
 */
using System;
using CargoExchangeEway.com.evlatec.Mail;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using System.IO;
using System.Web.Mvc;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using CargoExchangeEway.Models;

namespace CargoExchangeEway.Filters
{
    /// <summary>
    /// Web API calls OnException only for exceptions that the action lets escape, on controllers
    /// that carry this attribute.
    /// </summary>
    public class ExceptionMail : ExceptionFilterAttribute
    {  
        public override void OnException(System.Web.Http.Filters.HttpActionExecutedContext actionExecutedContext)
        {
            var body = "";
            // Model binding has usually consumed the body already, so the stream is rewound when
            // it can seek before the content is read again as text.
            using (Stream stream = actionExecutedContext.Request.Content.ReadAsStreamAsync().Result)
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                body = actionExecutedContext.Request.Content.ReadAsStringAsync().Result;
            }

            Mail_WebServices objmail = new Mail_WebServices();
            string controllerName = actionExecutedContext.ActionContext.ControllerContext.ControllerDescriptor.ControllerName;
            string actionName = actionExecutedContext.ActionContext.ActionDescriptor.ActionName;
            // The full URI, query string included, is the only record of GET parameters in the
            // mail.
            string parameters = actionExecutedContext.Request.RequestUri.AbsoluteUri.ToString();

            string subject = " Error Cargo Exchange  Alert<donotreply@alerts.example>";
            string message = "";
            string color = "Black";

            message += "<table width='80%'> <tr><td style='font-family: Verdana; font-size: 12px;'>Dear Admin ,<br/><br/></td></tr> <tr><td style='font-family: Verdana; font-size:12px;'>Eway Bill Api Error Found  in Url:  " + parameters + "  </td></tr>  </table><br/>";
            message += "<table border='1' width='800px' cellpadding='5' cellsapcing='2' style='border-collapse:collapse; border:1px solid Darkgray;'>";
            message += "<tr bgcolor='#CEE3F6'>";
            message += "<td style='font-size: 12px; border:1px solid Darkgray; font-family: Verdana;'>Parameters </td>";
            message += "<td style='font-size: 12px; border:1px solid Darkgray; font-family: Verdana;'>Controller Name </td>";
            message += "<td style='font-size: 12px; border:1px solid Darkgray; font-family: Verdana;'>Action Name </td>";
            message += "<td style='font-size: 12px; border:1px solid Darkgray; font-family: Verdana;'>Exception Name</td>";
            message += "</tr>";
            message += "<tr>";
            // Backslashes are stripped and quoted nested JSON is unwrapped before HTML-encoding,
            // so "a":"{\"b\":1}", becomes "a":{"b":1},. Controller and action names are inserted
            // without encoding.
            message += "<td style='font-size: 12px;  border:1px solid Darkgray; font-family: Verdana;'> <font color='" + color + "'> " + HttpUtility.HtmlEncode(body.Replace("\\", "").Replace(":\"{", ":{").Replace("}\",", "},")) + " &nbsp; </font> </td>";
            message += "<td style='font-size: 12px;  border:1px solid Darkgray; font-family: Verdana;'> <font color='" + color + "'> " + controllerName + " &nbsp; </font> </td>";
            message += "<td style='font-size: 12px;  border:1px solid Darkgray; font-family: Verdana;'> <font color='" + color + "'> " + actionName + "  &nbsp; </font> </td>";
            message += "<td style='font-size: 12px;  border:1px solid Darkgray; font-family: Verdana;'> <font color='" + color + "'> " + HttpUtility.HtmlEncode(actionExecutedContext.Exception.Message.ToString()) + "  &nbsp; </font> </td>";
            message += "</tr>";
            message += " </table>";

            // MailSend runs synchronously inside the filter, and if it throws, the response below
            // is never set.
            objmail.MailSend(subject, "admin@alerts.example", "", "", "Cargo Exchange Eway Api", message);

            var errorMessage = new CargoExchangeEway.Models.Message();
            var validation = new CargoExchangeEway.Models.Validation();

            errorMessage.message = actionExecutedContext.Exception.Message.ToString();
            errorMessage.code = 500;
            validation.status = false;
            validation.message = errorMessage;

            var request = actionExecutedContext.ActionContext.Request;
            // The client gets HTTP 400 with status false and the exception message under code 500.
            actionExecutedContext.Response = request.CreateResponse(HttpStatusCode.BadRequest, validation);
        }
    }
}
