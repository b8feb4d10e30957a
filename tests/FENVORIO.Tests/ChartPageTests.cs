/*
 * Opens the detail chart from FirstPage's button and checks its trackball labels. Values are cut
 * to two decimals without rounding, so 21.4567 gives 21,45, and they are printed with the Czech
 * decimal comma.
 */
using Syncfusion.Maui.Charts;

namespace FENVORIO.Tests;

public class ChartPageTests
{
    internal static ChartPage OpenFromFirstPage(AppSession s)
    {
        AppSession.Ui(() => AppSession.Find<Button>(s.FirstPage, b => b.Text == "Zobrazit detailní GRAF").Tap());
        return (ChartPage)((NavigationPage)s.Nav.CurrentPage).CurrentPage;
    }

    [Fact]
    public void TrackballLabelsAreCutToTwoDecimals()
    {
        using var s = new AppSession();
        var chart = OpenFromFirstPage(s).FindByName<SfCartesianChart>("tempChartDetail");

        var points = chart.MoveTrackball("21.4567", "3,14159", "5");

        Assert.Equal(new[] { "21,45", "3,14", "5" }, points.Select(p => p.Label));
    }
}
