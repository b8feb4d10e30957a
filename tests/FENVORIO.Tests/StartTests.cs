/*
 * Checks a fresh start: App is current, FirstPage is the navigation root and the licence message
 * is printed. FirstPage shows the version line and the server data source for the session's serial
 * number.
 */
namespace FENVORIO.Tests;

public class StartTests
{
    [Fact]
    public void StartShowsFirstPageInNavigationWithLicenceUnvalidated()
    {
        using var s = new AppSession(serialNumber: "START-1");

        Assert.Same(s.App, Application.Current);
        Assert.IsType<FirstPage>(s.Nav.CurrentPage);
        Assert.Contains("key was not validated", s.Output);
        Assert.Equal("1.5.6", s.FirstPage.BottomLine);
        Assert.Equal("Data uložená na serveru.\nKlimatizační jednotka: SN:START-1", s.FirstPage.TextDispValueSource);
        Assert.Equal("127.0.0.1", GlobalVariables.confIP);
    }
}
