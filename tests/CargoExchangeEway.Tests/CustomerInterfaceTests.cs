/*
 * Drives the customer endpoints over HTTP against rows written straight into the corer tables. The
 * shipment test empties the tables it reads and seeds one customer, two branches and, through
 * Shipment, two consignments. It then adds GPS readings for both lorries and compares eleven
 * fields of each returned shipment in order. It also checks that an empty branch code gives the
 * same answer and that an empty PAN gives a 400. The tracking test posts through Track and reads
 * the JSON envelope whatever the status code.
 */
using System.Globalization;
using System.Text;
using Xunit;
using static CargoExchangeEway.Tests.Service;

namespace CargoExchangeEway.Tests;

/// <summary>api/CustomerInterface: GetCNSDetails and Get_ConsignmentTracking.</summary>
public class CustomerInterfaceTests
{
    /// <summary>
    /// Seeds one consignment and its movement: a ct_cns row, a ct_clndtl row tying it to challan
    /// "CH" plus the number, and that challan with the lorry. Dates count back from the database's
    /// CURRENT_DATE, so the expectations built from DateTime.Today hold only if both clocks agree
    /// on the day.
    /// </summary>
    static void Shipment(string cnsNo, int bookedDaysAgo, string lorry, int? arrivedDaysAgo = null)
    {
        Exec("INSERT INTO corer.ct_cns VALUES ($1, 'NGP', CURRENT_DATE - $2, 'F', 'NGP', 'DEL', 'C001')", cnsNo, bookedDaysAgo);
        Exec("INSERT INTO corer.ct_clndtl VALUES ($1, 'NGP', CURRENT_DATE - $2, $3, 'NGP', CURRENT_DATE - $2)", cnsNo, bookedDaysAgo, "CH" + cnsNo);
        // The cast gives the parameter a type so that a null can be passed. CURRENT_DATE minus
        // NULL is NULL, which leaves the challan without an arrival date when arrivedDaysAgo is
        // omitted.
        Exec("INSERT INTO corer.ct_cln (challan_no, branch_branch_code, challan_date, lorry_regis_no, arrival_date) VALUES ($1, 'NGP', CURRENT_DATE - $2, $3, CURRENT_DATE - CAST($4 AS int))",
            "CH" + cnsNo, bookedDaysAgo, lorry, arrivedDaysAgo);
    }

    [Fact]
    public async Task ShipmentsOfTheLastDaysWithVehiclePositionAndDistances()
    {
        // Emptied first because the endpoint lists whatever shipments match, so leftover rows
        // would add to the expected two.
        Exec("TRUNCATE corer.ct_cns, corer.ct_clndtl, corer.ct_cln, corer.ct_unldtl, corer.ct_gps_edi, corer.cm_branch_tlog, corer.cm_branch_misc_tlog, corer.cm_cust");
        // Only customer C001 carries this PAN, and both shipments are booked for C001 at NGP.
        Exec("INSERT INTO corer.cm_cust VALUES ('AAACE1234F', 21.1458, 79.0882, 'NGP', 'C001')");
        Exec("INSERT INTO corer.cm_branch_tlog VALUES ('NGP', 'Nagpur'), ('DEL', 'Delhi')");
        Exec("INSERT INTO corer.cm_branch_misc_tlog VALUES ('DEL', 28.7041, 77.1025)");
        // On the way, last seen at Bhopal today; delivered yesterday at Delhi, where its lorry was unloaded.
        Shipment("NGP0000101", 2, "MH31AB1234");
        // Arrived a day ago and, through the unload row below, was unloaded at DEL; this is the
        // shipment expected as delivered.
        Shipment("NGP0000102", 4, "MH31CD5678", arrivedDaysAgo: 1);
        Exec("INSERT INTO corer.ct_unldtl VALUES ('NGP0000102', 'NGP', CURRENT_DATE - 4, CURRENT_DATE - 1, 'DEL')");
        // Each lorry gets an older and a newer reading. For the moving lorry the newer Bhopal
        // reading is expected. For the delivered one the expected position is the Delhi reading
        // from the unload day, not the later Sonipat one.
        Exec(@"INSERT INTO corer.ct_gps_edi VALUES ('MH31AB1234', 22.0573, 78.9382, CURRENT_DATE - 1 + time '09:00', NULL, 'Chhindwara'),
            ('MH31AB1234', 23.2599, 77.4126, CURRENT_DATE + time '00:05', 'Bhopal', NULL),
            ('MH31CD5678', 28.7041, 77.1025, CURRENT_DATE - 1 + time '08:00', 'Delhi', NULL), ('MH31CD5678', 28.9, 77.3, CURRENT_DATE + time '00:05', 'Sonipat', NULL)");

        var (status, body) = await Get("CustomerInterface/GetCNSDetails?PanNumber=AAACE1234F&BranchCode=NGP");
        Assert.Equal(200, status);
        // Each shipment becomes its eleven fields as strings, in the order of the expected rows;
        // property names are matched as the service spells them.
        var shipments = Json(body).EnumerateArray().Select(s => new[] { "shipmentNumber", "bookingLocation", "bookingDate", "destination", "vehical", "vehicalLat",
            "vehicalLocation", "status", "vehicalDistance", "odometer", "dailyTravelDistince" }.Select(name => s.GetProperty(name).GetString()));
        // Invariant culture keeps month abbreviations English, and the upper-casing matches the
        // upper-case month the service writes in dd-MMM-yyyy.
        string Day(int daysAgo, string format) => DateTime.Today.AddDays(-daysAgo).ToString(format, CultureInfo.InvariantCulture).ToUpperInvariant();
        // The expected order puts the four-day-old booking first. The expected daily distance is
        // the odometer over the days since booking, ending at arrival when delivered: 864 / 3 =
        // 288 and 292 / 2 = 146. The delivered shipment reports 0 remaining distance.
        Assert.Equal(new[]
        {
            new[] { "NGP0000102", "Nagpur", Day(4, "dd-MMM-yyyy"), "Delhi", "MH31CD5678", "28.7041", "Delhi", "Deliverd_on " + Day(1, "yyyy-MM-dd") + " 00:00:00", "0", "864", "288" },
            new[] { "NGP0000101", "Nagpur", Day(2, "dd-MMM-yyyy"), "Delhi", "MH31AB1234", "23.2599", "Bhopal", "On_The_Way", "606", "292", "146" },
        }, shipments);

        // With the branch left empty, the PAN alone picks the shipments, and since both belong to
        // the NGP customer the body is identical.
        Assert.Equal(body, (await Get("CustomerInterface/GetCNSDetails?PanNumber=AAACE1234F&BranchCode=")).Body);

        (status, body) = await Get("CustomerInterface/GetCNSDetails?PanNumber=&BranchCode=");
        // Errors come wrapped as message.message inside the body.
        Assert.Equal(400, status);
        Assert.Equal("Enter Valid Pan  Number", Json(body).GetProperty("message").GetProperty("message").GetString());
    }

    /// <summary>
    /// Posts a tracking request with the partner headers and returns the parsed body whatever the
    /// status code. The number is spliced into the JSON text unescaped, so callers pass plain
    /// alphanumeric values. GPS tracking is asked for and the POD image declined, which is why
    /// success expects a GPS detail and a null image.
    /// </summary>
    static async Task<System.Text.Json.JsonElement> Track(string cnsNo, string fullStatus, bool withToken = true)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "CustomerInterface/Get_ConsignmentTracking");
        // With withToken false, only the auth token header is dropped and the rest of the request
        // stays the same.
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
        // A lower-case number is accepted and echoed upper-cased.
        var result = await Track("mum1234567", "Y");
        Assert.Equal("SUCCESS", result.GetProperty("response").GetProperty("status").GetString());
        var detail = result.GetProperty("objCNS_TrackDetail");
        Assert.Equal("MUM1234567", detail.GetProperty("cnS_No").GetString());
        Assert.Equal(new[] { "Booked", "In Transit", "Arrived at Delivery Branch" }, detail.GetProperty("status").EnumerateArray().Select(s => s.GetProperty("status").GetString()));
        Assert.Contains("Noida", detail.GetProperty("gpS_TRACK_DETAIL").GetString());
        Assert.Null(detail.GetProperty("poD_Image").GetString());

        // With Full_Status_Flag N, only one status entry comes back instead of three.
        Assert.Equal(1, (await Track("MUM1234567", "N")).GetProperty("objCNS_TrackDetail").GetProperty("status").GetArrayLength());

        // An unknown number still yields a detail object, flagged N, with the message in the
        // envelope.
        result = await Track("BLR7654321", "Y");
        Assert.Equal("Invalid Consignment Number !", result.GetProperty("response").GetProperty("message").GetString());
        Assert.Equal("N", result.GetProperty("objCNS_TrackDetail").GetProperty("flag").GetString());

        // Without the token the controller answers ERROR and no detail object at all.
        result = await Track("MUM1234567", "Y", withToken: false);
        Assert.Equal("ERROR", result.GetProperty("response").GetProperty("status").GetString());
        Assert.Equal(System.Text.Json.JsonValueKind.Null, result.GetProperty("objCNS_TrackDetail").ValueKind);
    }
}
