using FENVORIO.UDP_toDelete;
using Microsoft.Maui.Storage;
using Module = UtmsModule.UtmsModule;

namespace FENVORIO.Tests;

/// <summary>The UTMS module stand-in on 127.0.0.1, reached as the app reaches it (ConfIp 127.0.0.1, ConfPort its port).</summary>
public sealed class ModuleFixture : IDisposable
{
    public const int Port = 16671;
    /// <summary>
    /// A module with serial M-42, temperatures 16.5 and 3.5 and the door open; the tests expect
    /// these values.
    /// </summary>
    public Module Module { get; } = new(Port, "M-42", 16.5f, 3.5f, door: true);
    public void Dispose() => Module.Dispose();
}

public class ModuleTests(ModuleFixture module) : IClassFixture<ModuleFixture>
{
    /// <summary>
    /// Pointing the app at the fixture's port makes FirstPage talk to the module instead of the
    /// data server. The door is the last status field set, so waiting for OPEN means the whole
    /// status was read.
    /// </summary>
    static AppSession Connect(string sn = "M-42", string answers = "", int refreshLocal = 10)
    {
        var s = new AppSession(serialNumber: sn, port: ModuleFixture.Port, answers: answers, refreshLocal: refreshLocal);
        AppSession.WaitFor(() => s.FirstPage.TextDoorStatus == "OPEN", "module status, whose door comes last");
        return s;
    }

    /// <summary>Opens AppConfig from FirstPage's toolbar and waits for the module's configuration.</summary>
    static AppConfig OpenSettings(AppSession s)
    {
        // Cleared first, so the serial number awaited below has to arrive in a new RES CONF reply.
        GlobalVariables.confLocalSerialNumber = "";
        var config = AppConfigTests.OpenFromFirstPage(s);
        AppSession.WaitFor(() => config.FindByName<Editor>("conf_ModuleSN").Text == "M-42", "RES CONF, whose serial number comes last");
        return config;
    }

    [Fact]
    public void DirectConnectionShowsModuleValuesAndPollsInLocalMode()
    {
        using var s = Connect(refreshLocal: 1);
        var page = s.FirstPage;

        Assert.True(GlobalVariables.connectedToLocalModule);
        Assert.Equal("Propojeno přímo s modulem. SN[M-42]\nIP:127.0.0.1", page.TextDispValueSource);
        Assert.Equal("16,5°C", page.TextTemperature1);
        Assert.Equal("3,5°C", page.TextTemperature2);
        Assert.Equal("min 18 °C - max 26 °C", page.MinSetTemperature);
        Assert.Equal(("ON", "OFF"), (page.TextRele1Status, page.TextRele2Status));
        Assert.Equal("max = 16,5°C", page.TextTemp1Max);
        Assert.DoesNotContain("[ALERT]", s.Output);

        // Split gives one more piece than there are matches, so more than 3 pieces means at least
        // three GET STTS sends. With refreshLocal 1 these must appear within the 5-second wait.
        AppSession.WaitFor(() => s.Output.Split("UDP_Send s parametrem (GET STTS)").Length > 3, "GET STTS again by the local refresh timer", 5000);
    }

    [Theory]
    [InlineData("ANO", "M-42")]
    [InlineData("NE", "OLD-1")]
    public void OtherSerialNumberIsTakenOnlyWhenAnsweredYes(string answer, string expected)
    {
        // The stored serial OLD-1 differs from the module's M-42, so the app asks. ANO takes M-42
        // and NE keeps OLD-1, in both the global and the preferences.
        using var s = Connect(sn: "OLD-1", answers: answer + "\n");

        Assert.Contains("[ALERT] UPOZORNĚNÍ: Sériové číslo přímo připojeního modulu je jiné", s.Output);
        Assert.Equal(expected, GlobalVariables.confSerialNumber);
        Assert.Equal(expected, Preferences.Get("ConfSerialNumber", ""));
    }

    [Fact]
    public void DeviceWithAnotherNameGivesErrorAndNoLocalMode()
    {
        using var other = new Module(ModuleFixture.Port + 1, "M-43", 20, 5, door: false, name: "ESP32");
        using var s = new AppSession(serialNumber: "M-43", port: ModuleFixture.Port + 1);

        AppSession.WaitFor(() => s.Output.Contains("[ALERT] CHYBA: Při inicializaci modulu UTMS. Modul se představil špatným jménem."), "error alert");
        Assert.False(GlobalVariables.connectedToLocalModule);
        Assert.Equal("15°C", s.FirstPage.TextTemperature1);
    }

    [Fact]
    public void ModuleSettingsAreReadValidatedAndSaved()
    {
        using var s = Connect();
        var config = OpenSettings(s);
        var minTemp = config.FindByName<Editor>("conf_TargetMinTemp");
        Assert.Equal(new[] { "18", "26", "60", "120", "30", "180", "127.0.0.1", "6670", "60" },
            new[] { "conf_TargetMinTemp", "conf_TargetMaxTemp", "conf_MinRunTime", "conf_MinRunTime2", "conf_MinStopTime", "conf_MinStopTime2", "conf_UdpInfoIP", "conf_UdpInfoPort", "conf_UdpInfoTimer" }
                .Select(n => config.FindByName<Editor>(n).Text));
        Assert.True(config.FindByName<Switch>("conf_InternalLed").IsToggled);
        // Save buttons stay off until a valid value is typed; a word, or an IP octet of 256, keeps
        // them off.
        Assert.False(config.IsEnabledButtMinTargetTemp);

        AppSession.Ui(() => minTemp.Text = "dvacet");
        Assert.False(config.IsEnabledButtMinTargetTemp);
        AppSession.Ui(() => config.FindByName<Editor>("conf_UdpInfoIP").Text = "127.0.0.256");
        Assert.False(config.IsEnabledButtUdpInfoIp);
        AppSession.Ui(() => config.FindByName<Editor>("conf_UdpInfoIP").Text = "127.0.0.2");
        Assert.True(config.IsEnabledButtUdpInfoIp);

        AppSession.Ui(() => minTemp.Text = "19.5");
        Assert.True(config.IsEnabledButtMinTargetTemp);
        AppSession.Ui(() => config.FindByName<Button>("buttSaveMinTargetTemp").Tap());
        // The button turns off again once the module acknowledges with ACQ TMPH.
        AppSession.WaitFor(() => !config.IsEnabledButtMinTargetTemp, "ACQ TMPH");
        AppSession.WaitFor(() => s.Output.Contains("Minimální teplota: 19.5°C"), "saved value shown");

        // Leaving the page and reopening it reads the configuration again, which shows that the
        // module kept 19.5. The test then writes 18 back, because the fixture is shared by the
        // class.
        AppSession.Ui(() => s.Nav.PopAsync());
        AppSession.WaitFor(() => GlobalVariables.connectedToLocalModule, "FirstPage connected again");
        config = OpenSettings(s);
        Assert.Equal("19.5", config.FindByName<Editor>("conf_TargetMinTemp").Text);
        AppSession.Ui(() => config.FindByName<Editor>("conf_TargetMinTemp").Text = "18");
        AppSession.Ui(() => config.FindByName<Button>("buttSaveMinTargetTemp").Tap());
        AppSession.WaitFor(() => !config.IsEnabledButtMinTargetTemp, "ACQ TMPH back to 18");
    }

    [Fact]
    public void ResetButtonsAreAcknowledged()
    {
        using var s = Connect();
        var config = OpenSettings(s);
        var alerts = new[]
        {
            ("Nulovat celkovou dobu sepnutého relé", "Byly vynulovány informace o celkové době běhu celého modulu."),
            ("Nulovat Min/Max Teploty 1", "teplotě pro čidlo číslo 1"),
            ("Nulovat Min/Max Teploty 2", "teplotě pro čidlo číslo 2"),
        };
        foreach (var (button, alert) in alerts)
        {
            AppSession.Ui(() => AppSession.Find<Button>(config, b => b.Text == button).Tap());
            AppSession.WaitFor(() => s.Output.Contains(alert), alert);
        }
    }

    [Fact]
    public void RestartsAreSentOnlyAfterConfirmation()
    {
        // Two answers per restart button: NE for the first tap and OK for the second.
        using var s = Connect(answers: "NE\nOK\nNE\nOK\n");
        var config = OpenSettings(s);
        foreach (var (button, command) in new[] { ("Restartovat modul", "APP RSTR"), ("Restartovat modul v režimu konfigurace", "APP RSTC") })
        {
            var restart = AppSession.Find<Button>(config, b => b.Text == button);
            int mark = AppSession.Mark();
            AppSession.Ui(restart.Tap);
            AppSession.WaitFor(() => AppSession.Since(mark).Contains("[ALERT] answer: NE"), "answer NE");
            // Gives a command sent after NE time to reach the log before the assertion.
            Thread.Sleep(200);
            Assert.DoesNotContain($"UDP_Send s parametrem ({command})", s.Output);
            AppSession.Ui(restart.Tap);
            AppSession.WaitFor(() => AppSession.Since(mark).Contains("[ALERT] answer: OK"), "answer OK");
            AppSession.WaitFor(() => s.Output.Contains($"UDP_Send s parametrem ({command})"), command);
        }
    }

    [Fact]
    public async Task UdpKomunikaceSendsListensAndFlagsNewResponse()
    {
        UDP_Komunikace.Init_UDP_Komunikace("::1", module.Module.Port); // an address its IPv4 client cannot connect to
        Assert.False(UDP_Komunikace.IsConnected());

        UDP_Komunikace.Init_UDP_Komunikace("127.0.0.1", module.Module.Port);
        Assert.True(UDP_Komunikace.IsConnected());
        Assert.True(await UDP_Komunikace.UDP_Send("WHO AREU"));

        // Polls Udp_Listen until a datagram arrives. NewResponse is then true once and false on
        // the call after the response was read.
        AppSession.WaitFor(() => UDP_Komunikace.Udp_Listen(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0)), "datagram");
        Assert.True(UDP_Komunikace.NewResponse());
        Assert.Equal("I AM UTMS(M-42)#", UDP_Komunikace.Response());
        Assert.False(UDP_Komunikace.NewResponse());
        UDP_Komunikace.Close();
    }
}
