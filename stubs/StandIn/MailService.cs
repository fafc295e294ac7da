// Stand-in for the mail web service: answers the SOAP 1.1 MailSend(from, to, cc, bcc, subject, body) that the
// service's Mail_WebServices proxy sends, and delivers each mail as a .eml file in the mail folder through
// System.Net.Mail's pickup directory.
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;

namespace StandIn;

class MailService(string mailDir)
{
    static readonly XNamespace Tempuri = "http://tempuri.org/";

    public async Task Handle(HttpListenerContext context)
    {
        XElement call = XDocument.Parse(await Http.Body(context)).Descendants(Tempuri + "MailSend").Single();
        string Part(string name) => (string)call.Element(Tempuri + name) ?? "";

        using var mail = new MailMessage
        {
            From = new MailAddress(Part("from")),
            Subject = Part("subject"),
            Body = Part("body"),
            IsBodyHtml = true,
            BodyEncoding = Encoding.UTF8,
            BodyTransferEncoding = System.Net.Mime.TransferEncoding.EightBit,
        };
        AddTo(mail.To, Part("to"));
        AddTo(mail.CC, Part("cc"));
        AddTo(mail.Bcc, Part("bcc"));
        using var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = mailDir };
        smtp.Send(mail);

        await Http.Reply(context, 200, "text/xml; charset=utf-8",
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
            "<soap:Body><MailSendResponse xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>");
    }

    static void AddTo(MailAddressCollection addresses, string list)
    {
        if (list.Trim() != "")
        {
            addresses.Add(list);
        }
    }
}
