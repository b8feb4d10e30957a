/*
 * End-to-end tests of the app against the in-process data server. Each test seeds MariaDB under a
 * fresh serial number, starts an AppSession for that serial and polls the page's bound properties
 * until the server's data appear. Expected strings follow the cs-CZ culture that AppSession sets,
 * so decimals print with a comma and dates through DateTime.ToString. ServerDownTests sits outside
 * the collection and relies on nothing listening on port 5080 while it runs.
 */
namespace FENVORIO.Tests;

[Collection("DataServer")]
public class DataServerTests(DataServerFixture server)
{
    /// <summary>
    /// The current time cut to the minute, so inserted timestamps compare exactly with what the
    /// server returns; it is computed once, when the class is first used.
    /// </summary>
    static readonly DateTime Now = DateTime.Now.Date.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute);

    [Fact]
    public async Task MainPageShowsNewestRecordAndRefreshesOnTimerAndButton()
    {
        var sn = DataServerFixture.NewSerial("MAIN");
        await DataServerFixture.Insert(sn, Now.AddHours(-2), t1: 19.5f);
        await DataServerFixture.Insert(sn, Now.AddHours(-1), t1: 21.5f, t2: 3.25f, door: 1);

        // A refresh of 2 seconds lets the timer refresh below show up well within WaitFor's
        // 8-second default.
        using var s = new AppSession(serialNumber: sn, refresh: 2);
        var page = s.FirstPage;
        // The door is the last value the page sets, so once it reads OPEN the other fields are
        // filled.
        AppSession.WaitFor(() => page.TextDoorStatus == "OPEN", "newest record, whose door comes last");
        Assert.Equal("21,5°C", page.TextTemperature1);
        Assert.Equal(Now.AddHours(-1).ToString(), page.TextLastDateTime);
        Assert.Equal("min 18 °C - max 26 °C", page.MinSetTemperature);
        Assert.Equal("3,25°C", page.TextTemperature2);
        // The extremes come from the newest record alone: 21.5-2 = 19.5 and 21.5+2 = 23.5, dated 3
        // and 2 hours before its Now-1h, that is Now-4h and Now-3h.
        Assert.Equal("min = 19,5°C", page.TextTemp1Min);
        Assert.Equal("max = 23,5°C", page.TextTemp1Max);
        Assert.Equal(Now.AddHours(-4).ToString(), page.TextTemp1MinDate);
        Assert.Equal(Now.AddHours(-3).ToString(), page.TextTemp1MaxDate);
        Assert.Equal("min = 2,25°C", page.TextTemp2Min);
        Assert.Equal(Now.AddHours(-5).ToString(), page.TextTemp2MaxDate);
        Assert.Equal(("ON", "OFF"), (page.TextRele1Status, page.TextRele2Status));
        // A total of 86400 s is one day, and heatTime 21600 / 86400 gives 25 %.
        Assert.Equal("Celková doba běhu\n1 den 0h 0min 0s", page.TextTotalRunTime);
        Assert.Equal("Zapnuto 25,00 % celkové doby.", page.TextRele1PercentRunTime);

        await DataServerFixture.Insert(sn, Now.AddMinutes(-30), t1: 22.5f);
        AppSession.WaitFor(() => page.TextTemperature1 == "22,5°C", "refresh by the timer");

        // Raised to 600 s, so the 23.5 below is expected from the button and not from a timer
        // tick.
        GlobalVariables.confRefreshInterval = 600;
        await DataServerFixture.Insert(sn, Now.AddMinutes(-10), t1: 23.5f);
        AppSession.Ui(() => AppSession.Find<Button>(page, b => b.Text.StartsWith("Aktualizovat")).Tap()); // the refresh button, by its bound text
        AppSession.WaitFor(() => page.TextTemperature1 == "23,5°C", "refresh by the button");
    }

    [Fact]
    public async Task MainPageChartHoldsLastConfiguredCountOfRecords()
    {
        var sn = DataServerFixture.NewSerial("CHART");
        // Five records one hour apart, with t1 from 25 down to 21. chartCount 3 keeps the newest
        // three: Now-3h, Now-2h and Now-1h, holding 23, 22 and 21.
        for (int i = 5; i >= 1; i--) await DataServerFixture.Insert(sn, Now.AddHours(-i), t1: 20 + i);
        using var s = new AppSession(serialNumber: sn, chartCount: 3);
        AppSession.WaitFor(() => s.FirstPage.ChartItems.Count == 3, "three chart items");
        var items = s.FirstPage.ChartItems.OrderBy(c => c.DateTime).ToList();
        Assert.Equal(new[] { Now.AddHours(-3), Now.AddHours(-2), Now.AddHours(-1) }, items.Select(c => c.DateTime));
        Assert.Equal(new[] { 23f, 22f, 21f }, items.Select(c => c.TempIn));
        Assert.All(items, c => Assert.Equal((18f, 26f, 4.5f), (c.TempSet, c.TempSetHigh, c.TempOut)));
    }

    [Fact]
    public async Task MainPageChartTakesMoreRecordsThanAnInt16Counts()
    {
        var sn = DataServerFixture.NewSerial("MANY");
        // Inserts 32768 rows a minute apart, one more than Int16 can count. The 90-second wait
        // below ends early on either the full count or any alert.
        await DataServerFixture.Insert(sn, Now, t1: 20, count: 32768);
        using var s = new AppSession(serialNumber: sn, chartCount: 40000);
        AppSession.WaitFor(() => s.FirstPage.ChartItems.Count == 32768 || s.Output.Contains("[ALERT]"), "all the records in the chart, or an error", 90000);
        Assert.DoesNotContain("[ALERT]", s.Output);
        Assert.Equal(32768, s.FirstPage.ChartItems.Count);
    }

    [Fact]
    public async Task DetailChartDefaultRangePickedRangeAndAllData()
    {
        var sn = DataServerFixture.NewSerial("DETAIL");
        // Records at 10, 5, 2 and 1 days back, with t1 equal to the day count. Odd days heat and
        // even days cool, and only day 1 has the door open. The default 3 days covers 2 values,
        // from Now-6 days covers 3, and all data covers 4.
        foreach (var days in new[] { 10, 5, 2, 1 })
            await DataServerFixture.Insert(sn, Now.AddDays(-days), t1: days, heat: days % 2, cool: 1 - days % 2, door: days == 1 ? 1 : 0);
        using var s = new AppSession(serialNumber: sn, detailDays: 3);
        var chart = ChartPageTests.OpenFromFirstPage(s);
        var refresh = chart.FindByName<ImageButton>("buttRefreshChart");
        AppSession.WaitFor(() => chart.TextChartTitle == "V grafu je zobrazeno 2 hodnot.", "default range of 3 days");
        Assert.Equal(new[] { 2f, 1f }, chart.DetailChartItems.OrderBy(d => d.DateTime).Select(d => d.TempIn));
        Assert.False(refresh.IsVisible);
        Thread.Sleep(300); // the page takes the pickers' changes once the chart is drawn

        AppSession.Ui(() => chart.FindByName<DatePicker>("DateFrom").Date = Now.AddDays(-6));
        Assert.True(refresh.IsVisible);
        AppSession.Ui(refresh.Tap);
        AppSession.WaitFor(() => chart.TextChartTitle == "V grafu je zobrazeno 3 hodnot.", "picked range");
        var door = chart.DetailChartItems.Single(d => d.TempIn == 1);
        Assert.Equal((true, true, false), (door.DoorOpened, door.HeatIsOn, door.CoolIsOn));
        Thread.Sleep(300);
        AppSession.Ui(() => chart.FindByName<TimePicker>("TimeTo").Time = new TimeSpan(23, 59, 0));
        Assert.True(refresh.IsVisible);

        AppSession.Ui(() => chart.FindByName<CheckBox>("CheckForAllData").IsChecked = true);
        Assert.True(refresh.IsVisible);
        AppSession.Ui(refresh.Tap);
        AppSession.WaitFor(() => chart.TextChartTitle == "V grafu je zobrazeno 4 hodnot.", "all data");
        // With all data checked, the pickers are set to span the oldest and newest record: from
        // Now-10 days, by date and time, to the date of Now-1 day.
        Assert.Equal(Now.AddDays(-10).Date, chart.FindByName<DatePicker>("DateFrom").Date);
        Assert.Equal(Now.AddDays(-10).TimeOfDay, chart.FindByName<TimePicker>("TimeFrom").Time);
        Assert.Equal(Now.AddDays(-1).Date, chart.FindByName<DatePicker>("DateTo").Date);
        Assert.Equal(4, chart.DetailChartItems.Count);
    }

    [Fact]
    public void SerialNumberWithoutRecordsLeavesChartsEmptyAndValuesKept()
    {
        using var s = new AppSession(serialNumber: DataServerFixture.NewSerial("EMPTY"));
        // Waits for the console line printed after the chart refresh, since an empty chart looks
        // the same before and after it.
        AppSession.WaitFor(() => s.Output.Contains("FirstPage.ChartItems = 0 items"), "chart refreshed");
        var chart = ChartPageTests.OpenFromFirstPage(s);
        AppSession.WaitFor(() => chart.TextChartTitle == "V grafu je zobrazeno 0 hodnot.", "empty detail chart");

        Assert.Empty(s.FirstPage.ChartItems);
        Assert.Empty(chart.DetailChartItems);
        // 15°C is what the page shows before any data arrive; a serial number with no records
        // leaves it so.
        Assert.Equal("15°C", s.FirstPage.TextTemperature1);
        Assert.DoesNotContain("[ALERT]", s.Output);
    }

    [Fact]
    public async Task CheckVersionReturnsServerVersion()
    {
        using var s = new AppSession();
        Assert.Equal(DataServerFixture.Version, await WebClient.CheckVersion());
    }

    [Fact]
    public async Task UploadStoresFileWithRightCredentialsOnly()
    {
        using var s = new AppSession();
        var name = DataServerFixture.NewSerial("photo") + ".jpg";
        var url = "http://127.0.0.1:5080/upload";

        // With a wrong password the upload returns false and shows the server's message as an
        // alert, and no file is written.
        Assert.False(await WebClient.UploadFileAsync(new byte[] { 1, 2, 3 }, name, Properties.Resources.SQL_UserName, "wrong", url));
        AppSession.WaitFor(() => s.Output.Contains("[ALERT] UPLOAD ERROR: ERROR: Wrong user name or password.\n\nThe file was not stored."), "error alert");
        Assert.False(File.Exists(Path.Combine(server.UploadDir, name)));

        // The path prefix is dropped, and the file is stored under its bare name in UploadDir.
        Assert.True(await WebClient.UploadFileAsync(new byte[] { 1, 2, 3 }, "/sdcard/" + name, Properties.Resources.SQL_UserName, Properties.Resources.SQL_UserNamePassword, url));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(server.UploadDir, name)));
    }
}

public class ServerDownTests
{
    [Fact]
    public void AppGoesOnWithoutDataServer()
    {
        // Nothing here starts the server, so the app's request is refused and the page keeps its
        // starting values without an alert.
        using var s = new AppSession(serialNumber: "DOWN");
        AppSession.WaitFor(() => s.Output.Contains("FirstPage.ChartItems = 0 items"), "chart refreshed");
        Assert.Contains("Connection refused", s.Output);
        Assert.Equal("15°C", s.FirstPage.TextTemperature1);
        Assert.DoesNotContain("[ALERT]", s.Output);
    }
}
