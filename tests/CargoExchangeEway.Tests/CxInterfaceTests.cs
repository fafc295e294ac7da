/*
 * Exercises the e-way bill actions of CxInterface. Each test calls one action and checks its HTTP
 * answer and, where the action writes, the corer tables afterwards. Bills are seeded with the
 * shared SavedBill and PendingBill helpers and named by the shared bill, Cancelled and transporter
 * values. Cancelled is the number every refusal case uses. Actions that only relay the API are
 * checked for their data fields and for the 417 they answer on a refusal.
 */
using Xunit;
using static CargoExchangeEway.Tests.Service;

namespace CargoExchangeEway.Tests;

/// <summary>api/CxInterface against the e-way bill API stand-in, ExtendFallBack aside.</summary>
public class CxInterfaceTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Reset runs before each one.
    /// </summary>
    public CxInterfaceTests() => Reset();

    [Fact]
    public async Task GstinDetailsComeFromTheApiAndAnEmptyGstinIsRefused()
    {
        var (status, body) = await Get("CxInterface/GetGSTINDetails?gstin=" + Transporter);
        Assert.Equal(200, status);
        // The body is a JSON string holding the API's JSON text, hence the second parse.
        Assert.Equal("Cargo Exchange Logistics", Json(Json(body).GetString()).GetProperty("data").GetProperty("tradeName").GetString());

        (status, body) = await Get("CxInterface/GetGSTINDetails?gstin=");
        Assert.Equal(400, status);
        Assert.Equal("Enter Valid GSTIN Number", Json(body).GetProperty("message").GetProperty("message").GetString());

        (status, body) = await Get("CxInterface/GetGSTINDetails?gstin=27XXXXX0000X1Z0");
        Assert.Equal(400, status);
        Assert.Contains("Invalid GSTIN", body);
    }

    [Fact]
    public async Task NewTransporterMovesTheBillToHistoryAndSavesItAnew()
    {
        SavedBill(Bill2);
        // Two item rows under the old transporter, so the move can be checked row for row.
        Exec("INSERT INTO corer.ct_ewb_edi_dtl (ewb_no, trans_gstin, product_name) VALUES ($1, $2, 'Bed Linen'), ($1, $2, 'Towels')", Bill2, Transporter);
        // Registers the new transporter; its third value is the division code expected on the
        // saved bill below.
        Exec("INSERT INTO corer.cm_gstin VALUES ($1, 'Tanvi Roadways', '2', '0')", OtherTransporter);

        var (status, body) = await Get($"CxInterface/UpdateEwayTransporter?UserGstin={OtherTransporter}&EwayBillNo={Bill2}");
        Assert.Equal(200, status);
        Assert.Equal(OtherTransporter, Json(body).GetProperty("data").GetProperty("transporterId").GetString());

        // The history copy keeps the old transporter, and both item rows move to the detail
        // history.
        Assert.Equal(Transporter, Rows("SELECT branch_gstin FROM corer.ct_ewb_edi_his WHERE ewb_no = $1", Bill2).Single()[0]);
        Assert.Equal(2, Rows("SELECT * FROM corer.ct_ewb_edi_dtl_his WHERE ewb_no = $1", Bill2).Count);
        // The bill is saved again under the new transporter with division 2 and extension location
        // CXC, and every item row now carries the new transporter.
        var saved = Rows("SELECT branch_gstin, div_code, ewb_extend_loc FROM corer.ct_ewb_edi WHERE ewb_no = $1", Bill2).Single();
        Assert.Equal(new object[] { OtherTransporter, "2", "CXC" }, saved);
        var items = Rows("SELECT product_name, trans_gstin FROM corer.ct_ewb_edi_dtl WHERE ewb_no = $1 ORDER BY product_name", Bill2);
        Assert.Equal(new[] { "Bed Linen", "Towels" }, items.Select(r => (string)r[0]));
        Assert.All(items, r => Assert.Equal(OtherTransporter, r[1]));

        // The reload fails (the service's own URL leads nowhere): the moved rows go back.
        string webConfig = Path.Combine(AppContext.BaseDirectory, "../../../../../src/CargoExchangeEway/Web.config");
        string original = File.ReadAllText(webConfig);
        try
        {
            File.WriteAllText(webConfig, original.Replace("api/CxInterface/\"", "api/CxInterface/Missing/\""));
            // Gives the running service time to see the edited file before the call.
            await Task.Delay(5000);
            (status, _) = await Get($"CxInterface/UpdateEwayTransporter?UserGstin={Transporter}&EwayBillNo={Bill2}");
        }
        finally
        {
            // Restored in finally so that a thrown call cannot leave the broken URL for later
            // tests.
            File.WriteAllText(webConfig, original);
        }
        // The failed reload answers 400, and the bill and its two item rows stay as the first move
        // left them, under the new transporter.
        Assert.Equal(400, status);
        Assert.Equal(OtherTransporter, Rows("SELECT branch_gstin FROM corer.ct_ewb_edi WHERE ewb_no = $1", Bill2).Single()[0]);
        Assert.Equal(2, Rows("SELECT * FROM corer.ct_ewb_edi_dtl WHERE ewb_no = $1", Bill2).Count);

        (_, body) = await Get($"CxInterface/UpdateEwayTransporter?UserGstin=&EwayBillNo={Bill2}");
        Assert.Equal("Transporter GSTN Number Is Required", Json(body).GetProperty("message").GetProperty("message").GetString());
    }

    [Fact]
    public async Task ExtendSingleWritesTheNewValidityAndAnswersARefusalsMessage()
    {
        SavedBill(Bill1);
        // Shared tail of the query; only the bill number changes between the two calls.
        const string query = "&VehicleNo=MH04AB1234&FromPlace=Nagpur&FromState=27&RemainingDistance=450&FromPincode=440023&Mode=1&DocNo=&ExtnRsnCode=4&ExtnRemarks=Transhipment";

        var (status, body) = await Get("CxInterface/ExtendEwayBillSingle?EwbNo=" + Bill1 + query);
        Assert.Equal(200, status);
        // The success text starts with a space and names the bill; ApiDate reads the new validity
        // out of it.
        Assert.StartsWith($" Eway Bill No {Bill1} Extend ", body);
        Assert.Equal(DateTime.Today.AddDays(2), ApiDate(body));
        // The stored validity equals the one in the answer, stamped by user CX today.
        var row = Rows("SELECT ewb_valid_date, upd_user, upd_date FROM corer.ct_ewb_edi WHERE ewb_no = $1", Bill1).Single();
        Assert.Equal(ApiDate(body), row[0]);
        Assert.Equal("CX", row[1]);
        Assert.Equal(DateTime.Today, ((DateTime)row[2]).Date);

        (_, body) = await Get("CxInterface/ExtendEwayBillSingle?EwbNo=" + Cancelled + query);
        // A refusal's message is answered as the whole body.
        Assert.Equal($"E-way bill {Cancelled} is cancelled and cannot be updated", body);
    }

    [Fact]
    public async Task ExtendStockKeepsHistoryAndRecordsTheExtensionOrItsRefusal()
    {
        SavedBill(Bill3);
        SavedBill(Cancelled);
        // Both bills wait for an extension at the same godown address that the query sends.
        PendingBill(Bill3, null, "Transport Nagar Godown");
        PendingBill(Cancelled, null, "Transport Nagar Godown");
        const string query = "&FromPlace=Nagpur&FromState=27&RemainingDistance=650&FromPincode=440023&Address=Transport%20Nagar%20Godown";

        var (_, body) = await Get("CxInterface/ExtendEwayBillStock?EwbNo=" + Bill3 + query);
        Assert.StartsWith($" Eway Bill No {Bill3} Extend ", body);
        // The previous validity, today, goes to history, while the bill now runs three days
        // further.
        Assert.Equal(DateTime.Today, Rows("SELECT ewb_valid_date FROM corer.ct_ewb_edi_his WHERE ewb_no = $1", Bill3).Single()[0]);
        Assert.Equal(DateTime.Today.AddDays(3), Rows("SELECT ewb_valid_date FROM corer.ct_ewb_edi WHERE ewb_no = $1", Bill3).Single()[0]);
        // Success sets upd_date and leaves status_message null; a refusal writes its message there
        // instead.
        var extended = Rows("SELECT upd_date, status_message FROM corer.ct_extend_ewb_sys WHERE ewb_no = $1", Bill3).Single();
        Assert.NotNull(extended[0]);
        Assert.Null(extended[1]);

        await Get("CxInterface/ExtendEwayBillStock?EwbNo=" + Cancelled + query);
        Assert.Equal($"E-way bill {Cancelled} is cancelled and cannot be updated",
            Rows("SELECT status_message FROM corer.ct_extend_ewb_sys WHERE ewb_no = $1", Cancelled).Single()[0]);
        // No history row for the refused bill: history is written only when the extension goes
        // through.
        Assert.Empty(Rows("SELECT * FROM corer.ct_ewb_edi_his WHERE ewb_no = $1", Cancelled));
    }

    [Fact]
    public async Task OnDemandAtlogReadsTheBillFromTheApi()
    {
        var (status, body) = await Get($"CxInterface/EwayBillOnDemandATLOG?Ewayno={Bill5}&GstinNo={Transporter}");
        Assert.Equal(200, status);
        var data = Json(body).GetProperty("data");
        Assert.Equal(Bill5, data.GetProperty("ewbNo").GetString());
        // Bill5 carries two items in the API's answer.
        Assert.Equal(2, data.GetProperty("itemList").GetArrayLength());
    }

    [Fact]
    public async Task OnDemandSavesTheBillAndOneDetailRowAnItem()
    {
        var (status, body) = await Get($"CxInterface/EwayBillOnDemand?Ewayno={Bill1}&GstinNo={Transporter}");
        Assert.Equal(200, status);
        Assert.Equal("Success", Json(body).GetProperty("message").GetProperty("message").GetString());
        // One saved bill row, with the transporter as branch and the consignor as generator; the
        // total comes back as text.
        var bill = Rows("SELECT branch_gstin, ewb_generated_by, inv_no, rej_status, total_inv_value FROM corer.ct_ewb_edi WHERE ewb_no = $1", Bill1).Single();
        Assert.Equal(new object[] { Transporter, Consignor, "INV-26-0001", "N-ACT", "253700" }, bill);
        var items = Rows("SELECT product_name, item_qty, vehicle_no FROM corer.ct_ewb_edi_dtl WHERE ewb_no = $1 ORDER BY product_name", Bill1);
        // One detail row per item, each with its quantity and a vehicle number.
        Assert.Equal(new[] { "Cotton Shirts|400", "Denim Trousers|250" }, items.Select(r => r[0] + "|" + r[1]));
        Assert.All(items, r => Assert.NotNull(r[2]));

        (status, body) = await Get($"CxInterface/EwayBillOnDemand?Ewayno=&GstinNo={Transporter}");
        Assert.Equal(400, status);
        Assert.Equal("Enter Eway Bill Number", Json(body).GetProperty("message").GetProperty("message").GetString());
    }

    [Fact]
    public async Task PartBUpdatesTheVehicleAtTheApiOrAnswers417()
    {
        var (status, body) = await Get($"CxInterface/EwayBillPartB?EwbNo={Bill5}&VehicleNo=MH12ZZ0001&FromPlace=Pune&FromState=27&cnsdate=12/12/2026&Reason=1");
        Assert.Equal(200, status);
        // The vehicle update is dated today.
        Assert.Equal(DateTime.Today, ApiDate(Json(body).GetProperty("data").GetProperty("vehicleUpdateDate").GetString()));
        (_, body) = await Get($"CxInterface/EwayBillOnDemandATLOG?Ewayno={Bill5}&GstinNo={Transporter}");
        // A fresh read of the same bill lists the new vehicle first.
        Assert.Equal("MH12ZZ0001", Json(body).GetProperty("data").GetProperty("vehiclListDetails")[0].GetProperty("vehicleNo").GetString());

        (status, body) = await Get($"CxInterface/EwayBillPartB?EwbNo={Cancelled}&VehicleNo=MH12ZZ0001&FromPlace=Pune&FromState=27&cnsdate=12/12/2026&Reason=1");
        // A refused update answers 417 with the API's error, not the 400 used for missing input.
        Assert.Equal(417, status);
        Assert.Contains("cancelled", Json(body).GetProperty("error").GetProperty("message").GetString());
    }

    [Fact]
    public async Task ExtendAnswersTheNewValidityOr417()
    {
        const string query = "&VehicleNo=MH12ZZ0001&FromPlace=Pune&FromState=27&RemainingDistance=900&FromPincode=411001&Mode=1&DocNo=&ExtnRsnCode=4&ExtnRemarks=Transhipment";
        var (status, body) = await Post("CxInterface/EwayBillExtend?EwbNo=" + Bill5 + query);
        Assert.Equal(200, status);
        // With 900 km remaining, the validity moves four days ahead here.
        Assert.Equal(DateTime.Today.AddDays(4), ApiDate(Json(body).GetProperty("data").GetProperty("validUpto").GetString()));

        (status, body) = await Post("CxInterface/EwayBillExtend?EwbNo=" + Cancelled + query);
        Assert.Equal(417, status);
        Assert.False(Json(body).GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task ExtendStockAnswersTheNewValidityOr417()
    {
        const string query = "&FromPlace=Pune&FromState=27&RemainingDistance=150&FromPincode=411001&Address=Warehouse%2012";
        var (status, body) = await Post("CxInterface/EwayBillExtendStock?EwbNo=" + Bill5 + query);
        Assert.Equal(200, status);
        // With 150 km left, the new validity is today.
        Assert.Equal(DateTime.Today, ApiDate(Json(body).GetProperty("data").GetProperty("validUpto").GetString()));

        (status, _) = await Post("CxInterface/EwayBillExtendStock?EwbNo=" + Cancelled + query);
        Assert.Equal(417, status);
    }

    [Fact]
    public async Task ConsolidateMakesOneBillOfSeveralAndWantsAtLeastOne()
    {
        string request = "{\"transDocDate\":\"12/12/2026\",\"gstNumber\":\"" + Transporter + "\",\"vehicleNo\":\"MH04AB1234\",\"fromState\":27," +
            "\"fromPlace\":\"Bhiwandi\",\"transMode\":1,\"transDocNo\":\"TS-1001\",\"tripSheetEwbBills\":[BILLS]}";
        // The BILLS placeholder is swapped for the trip-sheet list: two bills here, then none,
        // then one valid and one cancelled bill below.
        var (status, body) = await Post("CxInterface/ConsolidateEway", request.Replace("BILLS", $"{{\"ewbNo\":\"{Bill1}\"}},{{\"ewbNo\":\"{Bill5}\"}}"));
        Assert.Equal(200, status);
        // The consolidated bill number is ten digits.
        Assert.Matches(@"^\d{10}$", Json(body).GetProperty("data").GetProperty("cEwbNo").GetString());

        (_, body) = await Post("CxInterface/ConsolidateEway", request.Replace("BILLS", ""));
        Assert.Equal("Atleast One EwayBill  Is Required", Json(body).GetProperty("error").GetProperty("message").GetString());

        (_, body) = await Post("CxInterface/ConsolidateEway", request.Replace("BILLS", $"{{\"ewbNo\":\"{Bill1}\"}},{{\"ewbNo\":\"{Cancelled}\"}}"));
        // One cancelled bill makes the whole consolidation fail.
        Assert.False(Json(body).GetProperty("success").GetBoolean());
    }
}
