using System.Text;
using Xunit;
using static CargoExchangeEway.Tests.Service;

namespace CargoExchangeEway.Tests;

/// <summary>Jobs 12 and 13: api/CustomerInterface.</summary>
public class CustomerInterfaceTests
{
    [Fact]
    public async Task ShipmentsWantAPanNumber()
    {
        var (status, body) = await Get("CustomerInterface/GetCNSDetails?PanNumber=&BranchCode=");
        Assert.Equal(400, status);
        Assert.Equal("Enter Valid Pan  Number", Json(body).GetProperty("message").GetProperty("message").GetString());
    }

    static async Task<System.Text.Json.JsonElement> Track(string cnsNo, string fullStatus, bool withToken = true)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "CustomerInterface/Get_ConsignmentTracking");
        if (withToken)
        {
            request.Headers.Add("App_AuthToken", "trk-7f3a91c2-partner");
        }
        request.Headers.Add("App_IP_Address", "192.0.2.15");
        request.Headers.Add("PAN_NO", "AAACE1234F");
        request.Content = new StringContent("{\"Request\":{\"DivisionCode\":\"1\",\"CNS_No\":\"" + cnsNo + "\",\"GPS_Track_Flag\":\"Y\",\"POD_Image\":\"N\",\"Full_Status_Flag\":\"" + fullStatus + "\"}}",
            Encoding.UTF8, "application/json");
        using var response = await Http.SendAsync(request);
        return Json(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TrackingAnswersTheServicesDetailOrTheControllersErrors()
    {
        var result = await Track("mum1234567", "Y");
        Assert.Equal("SUCCESS", result.GetProperty("response").GetProperty("status").GetString());
        var detail = result.GetProperty("objCNS_TrackDetail");
        Assert.Equal("MUM1234567", detail.GetProperty("cnS_No").GetString());
        Assert.Equal(new[] { "Booked", "In Transit", "Arrived at Delivery Branch" }, detail.GetProperty("status").EnumerateArray().Select(s => s.GetProperty("status").GetString()));
        Assert.Contains("Noida", detail.GetProperty("gpS_TRACK_DETAIL").GetString());
        Assert.Null(detail.GetProperty("poD_Image").GetString());

        Assert.Equal(1, (await Track("MUM1234567", "N")).GetProperty("objCNS_TrackDetail").GetProperty("status").GetArrayLength());

        result = await Track("BLR7654321", "Y");
        Assert.Equal("Invalid Consignment Number !", result.GetProperty("response").GetProperty("message").GetString());
        Assert.Equal("N", result.GetProperty("objCNS_TrackDetail").GetProperty("flag").GetString());

        result = await Track("MUM1234567", "Y", withToken: false);
        Assert.Equal("ERROR", result.GetProperty("response").GetProperty("status").GetString());
        Assert.Equal(System.Text.Json.JsonValueKind.Null, result.GetProperty("objCNS_TrackDetail").ValueKind);
    }
}
