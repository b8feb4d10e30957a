/*
 * Drives the app-settings page as a user would. Each test starts an AppSession, opens the page
 * through FirstPage's single toolbar item and types into its editors on the main thread. It then
 * checks the globals, the captured console output or the page that navigation lands on. Saved
 * values are proven by zeroing the globals and reloading them from preferences, so an assertion
 * can pass only if the save wrote to the preferences file.
 */
namespace FENVORIO.Tests;

public class AppConfigTests
{
    /// <summary>
    /// Single throws unless FirstPage has exactly one toolbar item. The settings page becomes the
    /// root NavigationPage's CurrentPage, so it casts directly, unlike the chart page, which sits
    /// in a NavigationPage of its own.
    /// </summary>
    internal static AppConfig OpenFromFirstPage(AppSession s)
    {
        AppSession.Ui(() => s.FirstPage.ToolbarItems.Single().Tap());
        return (AppConfig)s.Nav.CurrentPage;
    }

    [Fact]
    public void AppSettingsTypedInAndSavedAreReadBack()
    {
        using var s = new AppSession();
        var page = OpenFromFirstPage(s);

        AppSession.Ui(() => page.FindByName<Editor>("conf_RefreshInterval").Text = "30");
        AppSession.Ui(() => page.FindByName<Editor>("conf_RefreshLocalInterval").Text = "5");
        AppSession.Ui(() => page.FindByName<Editor>("conf_SerialNo").Text = "SAVED-7");
        AppSession.Ui(() => page.FindByName<Editor>("conf_MainPageChartValuesCount").Text = "120");
        AppSession.Ui(() => page.FindByName<Editor>("conf_DetailChartDefaultDays").Text = "7");
        AppSession.Ui(() => page.FindByName<Editor>("conf_Port").Text = "16670");
        AppSession.Ui(() => AppSession.Find<Button>(page, b => b.Text == "Uložit konfiguraci aplikace").Tap());

        Assert.Same(s.FirstPage, s.Nav.CurrentPage);
        // Clears every value checked below, so each assertion can pass only through what
        // GetFromPreferences reads back.
        GlobalVariables.confRefreshInterval = GlobalVariables.confRefreshLocalInterval = GlobalVariables.confMainPageChartValueCount = GlobalVariables.confDetailChartDays = 0;
        GlobalVariables.confSerialNumber = GlobalVariables.confPort = GlobalVariables.confIP = "";
        GlobalVariables.GetFromPreferences();

        Assert.Equal(30, GlobalVariables.confRefreshInterval);
        Assert.Equal(5, GlobalVariables.confRefreshLocalInterval);
        Assert.Equal("SAVED-7", GlobalVariables.confSerialNumber);
        Assert.Equal(120, GlobalVariables.confMainPageChartValueCount);
        Assert.Equal(7, GlobalVariables.confDetailChartDays);
        Assert.Equal("16670", GlobalVariables.confPort);
        Assert.Equal("127.0.0.1", GlobalVariables.confIP);
    }

    [Fact]
    public void NonNumberIntervalGivesErrorAlertAnd60()
    {
        using var s = new AppSession();
        var page = OpenFromFirstPage(s);
        // Mark takes the current log length, so Since returns only what is printed after this
        // point and not the startup messages.
        int mark = AppSession.Mark();

        AppSession.Ui(() => page.FindByName<Editor>("conf_RefreshInterval").Text = "deset");

        Assert.Contains("[ALERT] CHYBA: Při zadávání intervalu došlo k následující chybě", AppSession.Since(mark));
        // An unparsable interval falls back to 60, not to the session's 600.
        Assert.Equal(60, GlobalVariables.confRefreshInterval);
    }

    [Fact]
    public void PortIsTakenOnlyAsNumberAndPagesOpenWithAnyPort()
    {
        using var s = new AppSession();
        var page = OpenFromFirstPage(s);
        int mark = AppSession.Mark();

        AppSession.Ui(() => page.FindByName<Editor>("conf_Port").Text = "abc");
        Assert.Contains("[ALERT] CHYBA: Při zadávání hodnoty došlo k následující chybě", AppSession.Since(mark));
        // The port keeps the session's value, 16669, because a non-number is rejected.
        Assert.Equal(AppSession.NoModulePort.ToString(), GlobalVariables.confPort);

        AppSession.Ui(() => page.FindByName<Editor>("conf_Port").Text = "40000"); // above Int16's maximum
        AppSession.Ui(() => AppSession.Find<Button>(page, b => b.Text == "Uložit konfiguraci aplikace").Tap());
        Assert.Same(s.FirstPage, s.Nav.CurrentPage);
        // Reopening shows that the settings page still opens after a port beyond the Int16 range
        // was saved.
        Assert.IsType<AppConfig>(OpenFromFirstPage(s));
    }
}
