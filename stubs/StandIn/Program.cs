// Stand-ins, in one program, for what the service talks to and that can't be had here:
// - PgRelay: the Oracle-compatible PostgreSQL server that the service's SQL was written for (port 15432, in front of
//   the real PostgreSQL on 15433);
// - EwayBillApi: the outside e-way bill API (http://127.0.0.1:8091);
// - MailService: the mail web service's SOAP MailSend (http://127.0.0.1:8092), delivering into $MAIL_DIR;
// - TrackingService: the consignment tracking service (http://127.0.0.1:8093).
// scripts/start.sh starts it; the service's Web.config points at these addresses.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn;

static class Program
{
    static async Task Main()
    {
        string here = AppContext.BaseDirectory;
        await Task.WhenAll(
            PgRelay.Run(15432, 15433),
            Http.Serve("http://127.0.0.1:8091/", new EwayBillApi(Path.Combine(here, "ewaybill-data.json")).Handle),
            Http.Serve("http://127.0.0.1:8092/", new MailService(Environment.GetEnvironmentVariable("MAIL_DIR")).Handle),
            Http.Serve("http://127.0.0.1:8093/", new TrackingService(Path.Combine(here, "tracking-data.json")).Handle));
    }
}

static class Http
{
    public static async Task Serve(string prefix, Func<HttpListenerContext, Task> handle)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        while (true)
        {
            HttpListenerContext context = await listener.GetContextAsync();
            _ = Task.Run(async () =>
            {
                try
                {
                    await handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    await Reply(context, 500, "text/plain", e.Message);
                }
            });
        }
    }

    public static async Task<string> Body(HttpListenerContext context)
    {
        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }

    public static Task Json(HttpListenerContext context, int status, JsonNode body)
    {
        return Reply(context, status, "application/json; charset=utf-8", body.ToJsonString());
    }

    public static async Task Reply(HttpListenerContext context, int status, string contentType, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }
}
