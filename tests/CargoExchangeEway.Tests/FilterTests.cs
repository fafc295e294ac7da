/*
 * Checks the behaviour wrapped around the actions. A thrown action is answered as a 400 with an
 * inner code of 500 and mailed with its route and the same message. A failing extension answers
 * its exception text and is mailed under its own subject. CORS headers are checked on both a
 * simple request and a preflight.
 */
using Xunit;
using static CargoExchangeEway.Tests.Service;

namespace CargoExchangeEway.Tests;

/// <summary>The exception mail, the extensions' error mail and CORS.</summary>
public class FilterTests
{
    /// <summary>
    /// Reset runs before every test.
    /// </summary>
    public FilterTests() => Reset();

    [Fact]
    public async Task AnActionThatThrowsAnswers400AndMailsTheAdmin()
    {
        // Markup instead of JSON makes the action throw.
        var (status, body) = await Post("CxInterface/ConsolidateEway", "<b>Bhiwandi</b>");
        Assert.Equal(400, status);
        var answer = Json(body);
        Assert.False(answer.GetProperty("status").GetBoolean());
        Assert.Equal(500, answer.GetProperty("message").GetProperty("code").GetInt32());
        string message = answer.GetProperty("message").GetProperty("message").GetString();

        // The admin mail holds the route and the very message the client got.
        string mail = await Mail(TimeSpan.FromSeconds(5), "To: admin@alerts.example", "api/CxInterface/ConsolidateEway", message);
        Assert.NotNull(mail);
        // The request body appears HTML-encoded, never as raw markup.
        Assert.Contains("&lt;b&gt;Bhiwandi&lt;/b&gt;", mail);
        Assert.DoesNotContain("<b>Bhiwandi", mail);
    }

    [Fact]
    public async Task AnExtensionThatFailsMailsItsError()
    {
        // FromState=abc cannot be parsed as a number, which raises the format error.
        var (_, body) = await Get($"CxInterface/ExtendEwayBillSingle?EwbNo={Bill1}&VehicleNo=MH04AB1234&FromPlace=Nagpur&FromState=abc" +
            "&RemainingDistance=450&FromPincode=440023&Mode=1&DocNo=&ExtnRsnCode=4&ExtnRemarks=Transhipment");
        Assert.Contains("Input string was not in a correct format", body);
        string mail = await Mail(TimeSpan.FromSeconds(5), "Subject: Error Found In Extend Validity", "Input string was not in a correct format");
        Assert.NotNull(mail);
    }

    [Fact]
    public async Task CorsHeadersForAnyOriginAndPreflightAnswered()
    {
        // An empty GSTIN fails, yet the CORS header is still set on the answer.
        using var request = new HttpRequestMessage(HttpMethod.Get, "CxInterface/GetGSTINDetails?gstin=");
        request.Headers.Add("Origin", "http://portal.example");
        using var response = await Http.SendAsync(request);
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());

        using var preflight = new HttpRequestMessage(HttpMethod.Options, "CustomerInterface/Get_ConsignmentTracking");
        preflight.Headers.Add("Origin", "http://portal.example");
        preflight.Headers.Add("Access-Control-Request-Method", "POST");
        // Header names are in lower case, as browsers send them, and the answer must allow
        // app_authtoken.
        preflight.Headers.Add("Access-Control-Request-Headers", "content-type,app_authtoken");
        using var answer = await Http.SendAsync(preflight);
        // The preflight is answered 200, with any origin and POST allowed.
        Assert.Equal(200, (int)answer.StatusCode);
        Assert.Equal("*", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("POST", answer.Headers.GetValues("Access-Control-Allow-Methods").Single());
        Assert.Contains("app_authtoken", answer.Headers.GetValues("Access-Control-Allow-Headers").Single());
    }
}
