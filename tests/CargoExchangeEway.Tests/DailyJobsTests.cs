/*
 * Runs the fallback endpoint and the scheduled jobs against seeded pending extensions. It then
 * checks the bill table, its history, the pending table and the mails sent. The fallback test
 * posts directly and reads the result at once. The job tests give RunDailyJob a job's setting name
 * and a check that becomes true once the job's effect shows in the tables or in a mail.
 */
using Xunit;
using static CargoExchangeEway.Tests.Service;

namespace CargoExchangeEway.Tests;

/// <summary>ExtendFallBack and the jobs that the program starts every day: the two auto extensions and the 4 AM mail.</summary>
public class DailyJobsTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so Reset runs before every one.
    /// </summary>
    public DailyJobsTests() => Reset();

    [Fact]
    public async Task FallBackExtendsThePendingBillsAndMailsTheOnesNotExtended()
    {
        SavedBill(Bill3);
        SavedBill(Cancelled);
        // Two bills are pending with a vehicle and no address, and the cancelled one will be
        // refused.
        PendingBill(Bill3, "MH43EF9012", "");
        PendingBill(Cancelled, "MH04GH3456", "");

        var (status, body) = await Post("CxInterface/ExtendFallBack");
        Assert.Equal(200, status);
        Assert.Equal("done", body);

        // The extended bill runs two days further, and its earlier row sits once in history.
        Assert.Equal(DateTime.Today.AddDays(2), Rows("SELECT ewb_valid_date FROM corer.ct_ewb_edi WHERE ewb_no = $1", Bill3).Single()[0]);
        Assert.Single(Rows("SELECT * FROM corer.ct_ewb_edi_his WHERE ewb_no = $1", Bill3));
        // Both pending rows are stamped, the refused one with the refusal message.
        var pending = Rows("SELECT ewb_no, upd_date IS NOT NULL, status_message FROM corer.ct_extend_ewb_sys ORDER BY ewb_no");
        Assert.Equal(new object[] { Bill3, true, null }, pending[0]);
        Assert.Equal(new object[] { Cancelled, true, $"E-way bill {Cancelled} is cancelled and cannot be updated" }, pending[1]);

        // The not-extended mail lists only the refused bill.
        string mail = await Mail(TimeSpan.FromSeconds(5), "Details Of EwayBill which is not extened today.");
        Assert.NotNull(mail);
        Assert.Contains("<td >" + Cancelled + "</td>", mail);
        Assert.DoesNotContain("<td >" + Bill3 + "</td>", mail);

        // A row that fails every time: the fallback tries once more, and only once.
        PendingBill(Bill1, "MH04AB1234", "");
        // A missing km makes this row fail on each attempt.
        Exec("UPDATE corer.ct_extend_ewb_sys SET km = NULL WHERE ewb_no = $1", Bill1);
        (status, body) = await Post("CxInterface/ExtendFallBack");
        Assert.Equal("done", body);
        // Pauses before counting so rows logged after the done answer are included; two rows mean
        // the first try plus the single retry.
        await Task.Delay(3000);
        Assert.Equal(2, Rows("SELECT * FROM corer.ct_cx_exception").Count);
    }

    /// <summary>
    /// Check for the job tests: true once the bill's pending row has an upd_date.
    /// </summary>
    static Func<Task<bool>> Extended(string ewbNo) => () => Task.FromResult(
        Rows("SELECT 1 FROM corer.ct_extend_ewb_sys WHERE ewb_no = $1 AND upd_date IS NOT NULL", ewbNo).Count > 0);

    [Fact]
    public async Task ExtensionOfMovingGoodsRunsByItself()
    {
        SavedBill(Bill3);
        PendingBill(Bill3, "MH43EF9012", null);

        // The moving-goods job extends a bill that has a vehicle and no address by two days.
        Assert.True(await RunDailyJob("ExtendEwayBillValidityTime", Extended(Bill3)));
        Assert.Null(Rows("SELECT status_message FROM corer.ct_extend_ewb_sys WHERE ewb_no = $1", Bill3).Single()[0]);
        Assert.Equal(DateTime.Today.AddDays(2), Rows("SELECT ewb_valid_date FROM corer.ct_ewb_edi WHERE ewb_no = $1", Bill3).Single()[0]);
    }

    [Fact]
    public async Task ExtensionOfGoodsInStockRunsByItself()
    {
        SavedBill(Bill3);
        PendingBill(Bill3, null, "Transport Nagar Godown");

        // The stock job handles the bill that has a godown address and no vehicle.
        Assert.True(await RunDailyJob("ExtendEwayBillValidityInstockTime", Extended(Bill3)));
        Assert.Null(Rows("SELECT status_message FROM corer.ct_extend_ewb_sys WHERE ewb_no = $1", Bill3).Single()[0]);
        Assert.Equal(DateTime.Today.AddDays(2), Rows("SELECT ewb_valid_date FROM corer.ct_ewb_edi WHERE ewb_no = $1", Bill3).Single()[0]);
    }

    [Fact]
    public async Task MailOfYesterdaysBillsNotExtendedRunsByItself()
    {
        // Rows one and two days back. The UPDATE below gives both the same upd_date and message,
        // so only this offset tells them apart.
        PendingBill(Bill1, "MH04AB1234", null, daysFromToday: -1);
        PendingBill(Bill5, "MH12JK7890", null, daysFromToday: -2);
        Exec("UPDATE corer.ct_extend_ewb_sys SET upd_date = CURRENT_DATE - 1, status_message = 'Vehicle not reachable'");

        string mail = null;
        // The check looks for the mail with no wait and keeps it for the assertions below.
        Assert.True(await RunDailyJob("SendMailTPTFourAMTime", async () => (mail = await Mail(TimeSpan.Zero, "Not Extended Today")) != null));
        // Only the bill one day back is mailed.
        Assert.Contains("<td >" + Bill1 + "</td>", mail);
        Assert.DoesNotContain("<td >" + Bill5 + "</td>", mail);
    }
}
