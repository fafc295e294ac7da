// Stand-in for the Oracle-compatible PostgreSQL server that the service's SQL was written for: it relays the
// PostgreSQL protocol both ways between the service and the real PostgreSQL, and turns the bare word SYSDATE, which
// PostgreSQL does not parse, into LOCALTIMESTAMP(0) in the SQL text of Query ('Q') and Parse ('P') messages.
// A statement with Oracle's (+) outer joins goes whole through Debian's ora2pg instead, which translates them, NVL,
// SYSDATE, TRUNC and subqueries without alias; before that, (+ ) is written (+) and the empty literal '' is NULL, as
// Oracle means it. oracle.sql beside it adds what Oracle has and PostgreSQL lacks: TRUNC(timestamp), one-argument
// TO_DATE, || of dates and a timestamp less a date.
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace StandIn;

static class PgRelay
{
    const int SslRequest = 80877103, GssEncRequest = 80877104;
    static readonly Regex SysDate = new(@"\bSYSDATE\b", RegexOptions.IgnoreCase);
    static readonly Regex OuterJoin = new(@"\(\+\s*\)"), Literal = new("'(?:[^']|'')*'");
    static readonly Regex Ora2PgHeader = new(@"^(--|SET client_encoding|\\set ).*$", RegexOptions.Multiline);

    public static async Task Run(int listenPort, int serverPort)
    {
        var listener = new TcpListener(IPAddress.Loopback, listenPort);
        listener.Start();
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Relay(client, serverPort);
        }
    }

    static async Task Relay(TcpClient client, int serverPort)
    {
        using (client)
        using (var server = new TcpClient())
        {
            try
            {
                await server.ConnectAsync(IPAddress.Loopback, serverPort);
                NetworkStream fromClient = client.GetStream(), toServer = server.GetStream();
                await Task.WhenAny(ClientToServer(fromClient, toServer), toServer.CopyToAsync(fromClient));
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
            }
        }
    }

    static async Task ClientToServer(Stream client, Stream server)
    {
        // The startup messages have no type byte: a length, then a code; SSL and GSS requests come before the real one.
        int code;
        do
        {
            byte[] head = await Read(client, 8);
            code = BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(4));
            await server.WriteAsync(head);
            await server.WriteAsync(await Read(client, BinaryPrimitives.ReadInt32BigEndian(head) - 8));
        } while (code == SslRequest || code == GssEncRequest);

        while (true)
        {
            byte[] head = await Read(client, 5);
            byte[] body = await Read(client, BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(1)) - 4);
            if (head[0] == 'Q' || head[0] == 'P')
            {
                body = Rewrite(body, head[0] == 'P' ? Array.IndexOf(body, (byte)0) + 1 : 0);
                BinaryPrimitives.WriteInt32BigEndian(head.AsSpan(1), body.Length + 4);
            }
            await server.WriteAsync(head);
            await server.WriteAsync(body);
        }
    }

    /// <summary>The message with its SQL text, a zero-terminated string at start, rewritten.</summary>
    static byte[] Rewrite(byte[] body, int start)
    {
        int end = Array.IndexOf(body, (byte)0, start);
        string sql = Encoding.UTF8.GetString(body, start, end - start);
        string rewritten = OuterJoin.IsMatch(sql)
            ? Ora2Pg(Literal.Replace(OuterJoin.Replace(sql, "(+)"), literal => literal.Value == "''" ? "NULL" : literal.Value))
            : SysDate.Replace(sql, "LOCALTIMESTAMP(0)");
        return rewritten == sql ? body : [.. body.AsSpan(0, start), .. Encoding.UTF8.GetBytes(rewritten), .. body.AsSpan(end)];
    }

    /// <summary>The statement translated by ora2pg, without the comments and settings that it writes before it.</summary>
    static string Ora2Pg(string sql)
    {
        string folder = Directory.CreateTempSubdirectory("ora2pg").FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, "in.sql"), sql + ";\n");
            using (Process ora2pg = Process.Start("ora2pg", ["-t", "QUERY", "-q", "-b", folder, "-i", Path.Combine(folder, "in.sql"), "-o", "out.sql"]))
            {
                ora2pg.WaitForExit();
            }
            return Ora2PgHeader.Replace(File.ReadAllText(Path.Combine(folder, "out.sql")), "").Trim().TrimEnd(';');
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    static async Task<byte[]> Read(Stream stream, int count)
    {
        var buffer = new byte[count];
        await stream.ReadExactlyAsync(buffer);
        return buffer;
    }
}
