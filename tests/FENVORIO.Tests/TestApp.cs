using System.Globalization;
using System.Text;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENVORIO.Tests;

/// <summary>
/// The app as MauiProgram starts it, with the preferences in a file of this test run (ConfIp always
/// 127.0.0.1, set before a page appears), the console captured, the user's alert answers on stdin
/// and the phone's Czech culture.
/// </summary>
sealed class AppSession : IDisposable
{
    /// <summary>A UDP port where no module answers.</summary>
    public const int NoModulePort = 16669;

    /// <summary>
    /// Static and shared by every session; each session reads only its own part through Mark and
    /// Since.
    /// </summary>
    static readonly StringBuilder Log = new();

    static AppSession()
    {
        // Named by process id and deleted first, so no preferences survive from an earlier run.
        var file = Path.Combine(Path.GetTempPath(), $"fenvorio-tests-{Environment.ProcessId}.json");
        File.Delete(file);
        // Set in the static constructor, which runs before any session touches Preferences.
        Environment.SetEnvironmentVariable("MAUI_PREFERENCES_FILE", file);
        Console.SetOut(new LogWriter());
        // The default covers threads started later, and CurrentCulture covers this one.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("cs-CZ"); // as on a Czech phone
    }

    public App App { get; private set; }
    public NavigationPage Nav { get; private set; }
    public FirstPage FirstPage { get; private set; }
    readonly int _mark;

    public AppSession(string serialNumber = "000", int port = NoModulePort, string answers = "", int refresh = 600, int refreshLocal = 10, int chartCount = 500, int detailDays = 3)
    {
        Preferences.Set("ConfIp", "127.0.0.1");
        Preferences.Set("ConfPort", port.ToString());
        Preferences.Set("ConfSerialNumber", serialNumber);
        Preferences.Set("ConfRefresh", refresh);
        Preferences.Set("ConfRefreshLocal", refreshLocal);
        Preferences.Set("ConfMainPageChartValueCount", chartCount);
        Preferences.Set("ConfDetailChartDays", detailDays);
        // Each alert answer is read as a line; once the answers run out, reads get null.
        Console.SetIn(new StringReader(answers));
        // Marked before the app is built, so Output includes what it prints at startup.
        _mark = Mark();
        Ui(() =>
        {
            App = (App)MauiProgram.CreateMauiApp().CreateApplication();
            Nav = (NavigationPage)App.MainPage;
            FirstPage = (FirstPage)Nav.CurrentPage;
            Nav.SendAppearing();
        });
    }

    /// <summary>Does what a user does, on the app's main thread.</summary>
    public static void Ui(Action action) => MainThread.InvokeOnMainThreadAsync(action).GetAwaiter().GetResult();

    /// <summary>What the app printed since this session started.</summary>
    public string Output => Since(_mark);

    public static int Mark() { lock (Log) return Log.Length; }
    public static string Since(int mark) { lock (Log) return Log.ToString(mark, Log.Length - mark); }

    public static void WaitFor(Func<bool> condition, string what, int ms = 8000)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        bool met;
        while (!(met = condition()) && DateTime.Now < end) Thread.Sleep(50);
        Assert.True(met, "Timed out waiting for: " + what);
    }

    /// <summary>
    /// Single throws when no element or more than one element matches.
    /// </summary>
    public static T Find<T>(Page page, Func<T, bool> match) where T : Element => page.Elements.OfType<T>().Single(match);

    /// <summary>
    /// Pairs with the SendAppearing call in the constructor.
    /// </summary>
    public void Dispose() => Ui(Nav.SendDisappearing);

    /// <summary>Keeps what the app prints; it takes no lock but the log's own, so it cannot deadlock with the console.</summary>
    sealed class LogWriter : TextWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
        public override void Write(char value) { lock (Log) Log.Append(value); }
        public override void Write(string value) { lock (Log) Log.Append(value); }
        public override void WriteLine(string value) { lock (Log) Log.Append(value).Append('\n'); }
    }
}
