using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace CargoExchangeEway.com.evlatec.Mail
{
    /// <summary>
    /// Proxy of the mail web service's SOAP MailSend, at the URL of the setting
    /// CargoExchangeEway_com_evlatec_Mail_Mail_WebServices.
    /// </summary>
    [WebServiceBinding(Name = "Mail_WebServicesSoap", Namespace = "http://tempuri.org/")]
    public class Mail_WebServices : SoapHttpClientProtocol
    {
        public Mail_WebServices()
        {
            Url = Properties.Settings.Default.CargoExchangeEway_com_evlatec_Mail_Mail_WebServices;
        }

        /// <summary>
        /// from is "Display name&lt;address&gt;"; to, cc and bcc are lists separated by commas; body is HTML.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/MailSend", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void MailSend(string from, string to, string cc, string bcc, string subject, string body)
        {
            Invoke("MailSend", new object[] { from, to, cc, bcc, subject, body });
        }
    }
}
