/*
 * Settings page that shows app-level values held in GlobalVariables and edits the configuration of
 * a connected module over UDP. Local fields (address, port, refresh intervals, serial number,
 * chart sizes) write straight into GlobalVariables on each text change, and SaveClicked persists
 * them. Each module field enables its own Set button when its entry is valid. That button sends a
 * command through the UdpToModule instance. The module's reply is drained in
 * UtmsModule_UdpJustReceivedConfig and dispatched by ProcessClientUdpResponse, which disables the
 * button again and shows a confirmation. When the page appears while connected, a new subscribed
 * UdpToModule sends GET CONF, and the RES CONF reply fills the module fields.
 */
using FENVORIO.Models;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace FENVORIO;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppConfig : ContentPage
{
    /// <summary>
    /// Channel to the module. The constructor's instance has no receive handler attached;
    /// ContentPage_Appearing replaces it with a subscribed one, and ContentPage_Disappearing
    /// detaches and clears it.
    /// </summary>
    UdpToModule _utmsModuleConfig;
    
    /// <summary>
    /// Guards the handlers that enable Set buttons. It is false while entries are filled by code,
    /// in the constructor and while applying RES CONF, so only user edits enable a button. The
    /// Conf_*_TextChanged handlers for local settings do not check it.
    /// </summary>
    bool _pageInitialized;

    public AppConfig()
    {
        InitializeComponent();
        // Makes this page the source for the XAML bindings to the IsEnabledButt* properties and
        // VisibleConfiguration.
        BindingContext = this;

        _utmsModuleConfig = new UdpToModule(GlobalVariables.confIP, Convert.ToInt32(GlobalVariables.confPort));
        // These assignments raise the TextChanged handlers, and the local Conf_* handlers write
        // the values back into GlobalVariables. For example, a stored port "0080" comes back as
        // "80" after the int round trip in Conf_Port_TextChanged.
        conf_IP.Text = GlobalVariables.confIP;
        conf_Port.Text = GlobalVariables.confPort;
        conf_RefreshInterval.Text = GlobalVariables.confRefreshInterval.ToString();
        conf_RefreshLocalInterval.Text = GlobalVariables.confRefreshLocalInterval.ToString();
        conf_SerialNo.Text = GlobalVariables.confSerialNumber;
        conf_MainPageChartValuesCount.Text = GlobalVariables.confMainPageChartValueCount.ToString();
        conf_DetailChartDefaultDays.Text = GlobalVariables.confDetailChartDays.ToString();
        conf_ModuleSN.Text = GlobalVariables.confLocalSerialNumber;

        conf_TargetMinTemp.Text = GlobalVariables.minSetTemperature.ToString();
        conf_TargetMaxTemp.Text = GlobalVariables.maxSetTemperature.ToString();

        conf_MinRunTime.Text = GlobalVariables.appMinRunTime1.ToString();
        conf_MinRunTime2.Text = GlobalVariables.appMinRunTime2.ToString();
        conf_MinStopTime.Text = GlobalVariables.appMinStopTime1.ToString();
        conf_MinStopTime2.Text = GlobalVariables.appMinStopTime2.ToString();

        conf_UdpInfoIP.Text = GlobalVariables.appUdpInfoIP;
        conf_UdpInfoPort.Text = GlobalVariables.appUdpInfoPort.ToString();
        conf_UdpInfoTimer.Text = GlobalVariables.appUdpInfoInterval.ToString();

        // Set last, so the Set-button handlers ignore every assignment above.
        _pageInitialized = true;
    }

    /// <summary>
    /// Evaluated from the global connection flag each time the binding reads it.
    /// </summary>
    public bool VisibleConfiguration => GlobalVariables.connectedToLocalModule;

    private void SaveClicked(object sender, EventArgs e)
    {
        // Persists only what GlobalVariables already holds. Local fields are written on every
        // keystroke. Module fields reach GlobalVariables only from a RES CONF reply, so module
        // values that were typed but not yet received are not part of this save.
        GlobalVariables.SetToPreferences();
        Navigation.PopAsync();
    }


    /// <summary>
    /// Backing field for a Set button's enabled state. The setter raises PropertyChanged so the
    /// bound button updates, and each IsEnabledButt* pair below follows the same pattern.
    /// </summary>
    bool _IsEnabledButtModuleSn;
    public bool IsEnabledButtModuleSn
    {
        get => _IsEnabledButtModuleSn;
        set { _IsEnabledButtModuleSn = value; OnPropertyChanged(nameof(IsEnabledButtModuleSn)); }
    }

    /// <summary>
    /// Any edit enables the button; the text is not validated.
    /// </summary>
    void ModuleSNChanged(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
            IsEnabledButtModuleSn = true;
        }
    }

    async void SetModuleSN_Clicked(System.Object sender, System.EventArgs e)
    {
        // The second argument names the reply command. Its ACQ SNSN case in
        // ProcessClientUdpResponse disables the button and shows the value the module stored.
        await _utmsModuleConfig.SendUdp($"SET SNSN {conf_ModuleSN.Text}", "ACQ SNSN");
    }


    bool _IsEnabledButtMinRunTime;
    public bool IsEnabledButtMinRunTime
    {
        get => _IsEnabledButtMinRunTime;
        set { _IsEnabledButtMinRunTime = value; OnPropertyChanged(nameof(IsEnabledButtMinRunTime)); }
    }

    void MinRunTimeChanged(System.Object sender, TextChangedEventArgs e)
    {
         if (_pageInitialized)
        {
            Console.WriteLine(e.NewTextValue);
            // Enabled only for whole numbers under en-US rules: "30" enables, while "12.5" or an
            // empty entry disables.
            IsEnabledButtMinRunTime = int.TryParse(e.NewTextValue, new CultureInfo("en-US"), out _);
        }
    }

    async void SetMinRunTimeClicked(System.Object sender, System.EventArgs e)
    {
        // Sends the entry text as typed, e.g. "MIN RUNT 30"; the ACQ RUNT reply disables the
        // button again.
        await _utmsModuleConfig.SendUdp($"MIN RUNT {conf_MinRunTime.Text}", "ACQ RUNT");
    }

    bool _IsEnabledButtMinStopTime;
    public bool IsEnabledButtMinStopTime
    {
        get => _IsEnabledButtMinStopTime;
        set { _IsEnabledButtMinStopTime = value; OnPropertyChanged(nameof(IsEnabledButtMinStopTime)); }
    }

    void MinStopTimeChanged(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
            Console.WriteLine(e.NewTextValue);
            // Same whole-number check as the first run-time field.
            IsEnabledButtMinStopTime = int.TryParse(e.NewTextValue, new CultureInfo("en-US"), out _);
        }
    }

    async void SetMinStopTimeClicked(object sender, EventArgs e)
    {
        await _utmsModuleConfig.SendUdp($"MIN STPT {conf_MinStopTime.Text}", "ACQ STPT");
    }


    bool _IsEnabledButtMinRunTime2;
    public bool IsEnabledButtMinRunTime2
    {
        get => _IsEnabledButtMinRunTime2;
        set { _IsEnabledButtMinRunTime2 = value; OnPropertyChanged(nameof(IsEnabledButtMinRunTime2)); }
    }

    void MinRunTime2Changed(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
            Console.WriteLine(e.NewTextValue);
            IsEnabledButtMinRunTime2 = int.TryParse(e.NewTextValue, new CultureInfo("en-US"), out _);
        }
    }

    async void SetMinRunTimeClicked2(object sender, EventArgs e)
    {
        // Going by the confirmation texts in ProcessClientUdpResponse, RUNC and STPC carry the
        // cooling times, while RUNT and STPT carry the heating times.
        await _utmsModuleConfig.SendUdp($"MIN RUNC {conf_MinRunTime2.Text}", "ACQ RUNC");
    }

    bool _IsEnabledButtMinStopTime2;
    public bool IsEnabledButtMinStopTime2
    {
        get => _IsEnabledButtMinStopTime2;
        set { _IsEnabledButtMinStopTime2 = value; OnPropertyChanged(nameof(IsEnabledButtMinStopTime2)); }
    }

    void MinStopTime2Changed(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
            Console.WriteLine(e.NewTextValue);
            IsEnabledButtMinStopTime2 = int.TryParse(e.NewTextValue, new CultureInfo("en-US"), out _);
        }
    }

    async void SetMinStopTimeClicked2(object sender, EventArgs e)
    {
        await _utmsModuleConfig.SendUdp($"MIN STPC {conf_MinStopTime2.Text}", "ACQ STPC");
    }

    bool _IsEnabledButtInternalLed;
    public bool IsEnabledButtInternalLed
    {
        get => _IsEnabledButtInternalLed;
        set { _IsEnabledButtInternalLed = value; OnPropertyChanged(nameof(IsEnabledButtInternalLed)); }
    }

    void conf_InternalLed_Toggled(System.Object sender, ToggledEventArgs e)
    {
        if (_pageInitialized)
        {
            // Toggling either way enables the button; the value sent is read from the switch at
            // click time.
            IsEnabledButtInternalLed = true;
        }
    }

    async void SaveInternalLedClicked(System.Object sender, System.EventArgs e)
    {
        // Sends 1 for on and 0 for off, which matches the "1" test applied to RES CONF field 9.
        await _utmsModuleConfig.SendUdp($"SET ESPL {(conf_InternalLed.IsToggled ? "1" : "0")}", "ACQ ESPL");
    }


    bool _IsEnabledButtUdpInfoIp;
    public bool IsEnabledButtUdpInfoIp
    {
        get => _IsEnabledButtUdpInfoIp;
        set { _IsEnabledButtUdpInfoIp = value; OnPropertyChanged(nameof(IsEnabledButtUdpInfoIp)); }
    }

    void UdpInfoIpChanged(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
             // Enabled only when IPAddress.TryParse accepts the text as an IPv4 or IPv6 address;
             // an empty entry or plain words disable it.
             IsEnabledButtUdpInfoIp = IPAddress.TryParse(e.NewTextValue, out _);   
        }
    }

    async void SetUdpInfoIpClicked(object sender, EventArgs e)
    {
        await _utmsModuleConfig.SendUdp($"SET UDIP {conf_UdpInfoIP.Text}", "ACQ UDIP");
    }

    bool _IsEnabledButtUdpInfoPort;
    public bool IsEnabledButtUdpInfoPort
    {
        get => _IsEnabledButtUdpInfoPort;
        set { _IsEnabledButtUdpInfoPort = value; OnPropertyChanged(nameof(IsEnabledButtUdpInfoPort)); }
    }

    void UdpInfoPortChanged(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
             // Any text that parses as an int enables the button.
             IsEnabledButtUdpInfoPort = int.TryParse(e.NewTextValue, out _);   
        }
    }

    async void SetUdpInfoPortClicked(object sender, EventArgs e)
    {
        await _utmsModuleConfig.SendUdp($"SET UDPN {conf_UdpInfoPort.Text}", "ACQ UDPN");
    }

    bool _IsEnabledButtUdpInfoTimer;
    public bool IsEnabledButtUdpInfoTimer
    {
        get => _IsEnabledButtUdpInfoTimer;
        set { _IsEnabledButtUdpInfoTimer = value; OnPropertyChanged(nameof(IsEnabledButtUdpInfoTimer)); }
    }

    void UdpInfoTimerChanged(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
             // Whole seconds under en-US rules, like the run and stop times.
             IsEnabledButtUdpInfoTimer = int.TryParse(e.NewTextValue, new CultureInfo("en-US"), out _);   
        }
    }

    async void SetUdpInfoTimerClicked(object sender, EventArgs e)
    {
        await _utmsModuleConfig.SendUdp($"SET INFI {conf_UdpInfoTimer.Text}", "ACQ INFI");
    }


    /// <summary>
    /// Updates the global on each keystroke. Text that is not an en-US integer throws: an empty
    /// field gives a FormatException, and a number beyond int range gives an OverflowException. The
    /// alert is then shown and the interval falls back to 60, while the entry keeps the text the
    /// user typed.
    /// </summary>
    void Conf_RefreshInterval_TextChanged(System.Object sender, TextChangedEventArgs e)
    {
        try
        {
            GlobalVariables.confRefreshInterval = Convert.ToInt32(e.NewTextValue, new CultureInfo("en-US"));
        }
        catch (Exception ex)
        {
            CommonFunc.ShowAlert("CHYBA", $"Při zadávání intervalu došlo k následující chybě: {ex.Message}", "ROZUMÍM").Wait();
            GlobalVariables.confRefreshInterval = 60;
        }
    }

    void Conf_RefreshLocalInterval_TextChanged(System.Object sender, TextChangedEventArgs e)
    {
        try
        {
            // Same parsing and fallback of 60 as the remote refresh interval.
            GlobalVariables.confRefreshLocalInterval = Convert.ToInt32(e.NewTextValue, new CultureInfo("en-US"));
        }
        catch (Exception ex)
        {
            CommonFunc.ShowAlert("CHYBA", $"Při zadávání intervalu došlo k následující chybě: {ex.Message}", "ROZUMÍM").Wait();
            GlobalVariables.confRefreshLocalInterval = 60;
        }
    }

    void Conf_SerialNo_TextChanged(System.Object sender, TextChangedEventArgs e)
    {
        try
        {
            // Stored as typed, with no parsing, so the catch keeps the "000" fallback only for an
            // exception from the assignment itself.
            GlobalVariables.confSerialNumber = e.NewTextValue;
        }
        catch (Exception ex)
        {
            CommonFunc.ShowAlert("CHYBA", $"Při zadávání hodnoty došlo k následující chybě: {ex.Message}", "ROZUMÍM").Wait();
            GlobalVariables.confSerialNumber = "000";
        }
    }

    void Conf_MainPageChartValuesCount_TextChanged(System.Object sender, TextChangedEventArgs e)
    {
        try
        {
            // Invalid input falls back to 0 here rather than 60.
            GlobalVariables.confMainPageChartValueCount = Convert.ToInt32(e.NewTextValue, new CultureInfo("en-US"));
        }
        catch (Exception ex)
        {
            CommonFunc.ShowAlert("CHYBA", $"Při zadávání hodnoty došlo k následující chybě: {ex.Message}", "ROZUMÍM").Wait();
            GlobalVariables.confMainPageChartValueCount = 0;
        }
    }

    void Conf_DetailChartDefaultDays_TextChanged(System.Object sender, TextChangedEventArgs e)
    {
        try
        {
            // Number of days; invalid input also falls back to 0.
            GlobalVariables.confDetailChartDays = Convert.ToInt32(e.NewTextValue, new CultureInfo("en-US"));
        }
        catch (Exception ex)
        {
            CommonFunc.ShowAlert("CHYBA", $"Při zadávání hodnoty došlo k následující chybě: {ex.Message}", "ROZUMÍM").Wait();
            GlobalVariables.confDetailChartDays = 0;
        }
    }

    void Conf_IP_TextChanged(System.Object sender, TextChangedEventArgs e)
    {
        try
        {
            // Stored as typed. ContentPage_Appearing reads it when it creates the next
            // UdpToModule.
            GlobalVariables.confIP = e.NewTextValue;
        }
        catch (Exception ex)
        {
            CommonFunc.ShowAlert("CHYBA", $"Při zadávání IP adresy došlo k následující chybě: {ex.Message}", "ROZUMÍM").Wait();
        }
    }

    void Conf_Port_TextChanged(System.Object sender, TextChangedEventArgs e)
    {
        try
        {
            // Round-trips through int, so the stored port is normalised text, e.g. "0080" becomes
            // "80". On invalid input the assignment never runs, so the previous port stays.
            GlobalVariables.confPort = Convert.ToInt32(e.NewTextValue, new CultureInfo("en-US")).ToString();
        }
        catch (Exception ex)
        {
            CommonFunc.ShowAlert("CHYBA", $"Při zadávání hodnoty došlo k následující chybě: {ex.Message}", "ROZUMÍM").Wait();
        }
    }

    bool _IsEnabledButtMinTargetTemp;
    public bool IsEnabledButtMinTargetTemp
    {
        get => _IsEnabledButtMinTargetTemp;
        set { _IsEnabledButtMinTargetTemp = value; OnPropertyChanged(nameof(IsEnabledButtMinTargetTemp)); }
    }

    void TargetMinTempChanged(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
            Console.WriteLine(e.NewTextValue);
            // Accepts decimal values written with a dot under en-US rules, e.g. "21.5"; an empty
            // entry disables the button.
            IsEnabledButtMinTargetTemp = float.TryParse(e.NewTextValue, new CultureInfo("en-US"), out _);
        }
    }

    async void SetMinTargetTempClicked(object sender, EventArgs e)
    {
        // Going by the ACQ confirmations, TMPH carries the minimum target temperature and TMPC the
        // maximum.
        await _utmsModuleConfig.SendUdp($"SET TMPH {conf_TargetMinTemp.Text}", "ACQ TMPH");
    }

    bool _IsEnabledButtMaxTargetTemp;
    public bool IsEnabledButtMaxTargetTemp
    {
        get => _IsEnabledButtMaxTargetTemp;
        set { _IsEnabledButtMaxTargetTemp = value; OnPropertyChanged(nameof(IsEnabledButtMaxTargetTemp)); }
    }

    void TargetMaxTempChanged(System.Object sender, TextChangedEventArgs e)
    {
        if (_pageInitialized)
        {
            Console.WriteLine(e.NewTextValue);
            IsEnabledButtMaxTargetTemp = float.TryParse(e.NewTextValue, new CultureInfo("en-US"), out _);
        }
    }

    async void SetMaxTargetTempClicked(System.Object sender, System.EventArgs e)
    {
        await _utmsModuleConfig.SendUdp($"SET TMPC {conf_TargetMaxTemp.Text}", "ACQ TMPC");
    }

    /// <summary>
    /// Handles one reply from the module. It splits the reply into a command and a parameter,
    /// normalises the parameter's separators and runs the matching case. Commands with no case,
    /// such as the ACQ RSTR and ACQ RSTC replies to the restart buttons, have no effect. Any
    /// exception is shown in an alert and logged, not propagated.
    /// </summary>
    private bool ProcessClientUdpResponse(string udpResp)
    {
        bool currentColorOn = false;

        try
        {
            Console.WriteLine("UDP UTMS Config Response: " + udpResp);

            // A split index is used only from 4 to 8. For "ACQ RUNT 30#", an index of 8 gives
            // command "ACQ RUNT" and parameter "30#". Outside that range both stay empty, and no
            // case matches.
            int replaceIndex = CommonFunc.IndexOfRepeatedChar(udpResp, ' ', 2);
            string command = string.Empty;
            string parameter = string.Empty;
            if (replaceIndex is > 3 and < 9)
            {
                command = udpResp[..replaceIndex].Trim();
                parameter = udpResp[replaceIndex..].Trim();
            }

            // Drops a trailing # terminator, so "30#" becomes "30".
            if (parameter.EndsWith("#"))
                parameter = parameter[..^1];
            // Commas and equals signs both become ';', so "a=1,b" splits into "a", "1" and "b".
            parameter = parameter.Replace( ',', ';');
            parameter = parameter.Replace('=', ';');
            string[] valuesParam = parameter.Split(';');


            switch (command)
            {
                case "I AM":
                    // Only an identity starting with UTMS is accepted; the serial number extracted
                    // from it goes to both the global and the entry.
                    if (parameter.StartsWith("UTMS"))
                    {
                        GlobalVariables.confLocalSerialNumber = CommonFunc.GetSnFromText(parameter);
                        conf_ModuleSN.Text = CommonFunc.GetSnFromText(parameter);
                    }
                    else
                    {
                        // Any other identity clears the local-module connection flag and alerts
                        // the user.
                        GlobalVariables.connectedToLocalModule = false;
                        CommonFunc.ShowAlertNoAsync("CHYBA", "Při inicializaci modulu UTMS. Modul se představil špatným jménem.", "OK");
                    }
                    break;

                case "RES CONF":
                    // Cleared while the entries are filled so their Changed handlers do not enable
                    // Set buttons, then set again after the block.
                    _pageInitialized = false;
                    // Needs at least 11 fields, in this order: min temp, max temp, run time 1, run
                    // time 2, stop time 1, stop time 2, info IP, info port, info interval, LED
                    // flag and module serial. A shorter reply changes nothing.
                    if (valuesParam.Length > 10)
                    {
                        GlobalVariables.minSetTemperature = Convert.ToSingle(valuesParam[0], new CultureInfo("en-US"));
                        conf_TargetMinTemp.Text = valuesParam[0];
                        GlobalVariables.maxSetTemperature = Convert.ToSingle(valuesParam[1], new CultureInfo("en-US"));
                        conf_TargetMaxTemp.Text = valuesParam[1];

                        GlobalVariables.appMinRunTime1 = Convert.ToInt32(valuesParam[2], new CultureInfo("en-US"));
                        conf_MinRunTime.Text = valuesParam[2];
                        GlobalVariables.appMinRunTime2 = Convert.ToInt32(valuesParam[3], new CultureInfo("en-US"));
                        conf_MinRunTime2.Text = valuesParam[3];
                        GlobalVariables.appMinStopTime1 = Convert.ToInt32(valuesParam[4], new CultureInfo("en-US"));
                        conf_MinStopTime.Text = valuesParam[4];
                        GlobalVariables.appMinStopTime2 = Convert.ToInt32(valuesParam[5], new CultureInfo("en-US"));
                        conf_MinStopTime2.Text = valuesParam[5];

                        GlobalVariables.appUdpInfoIP = valuesParam[6];
                        conf_UdpInfoIP.Text = GlobalVariables.appUdpInfoIP;
                        GlobalVariables.appUdpInfoPort = valuesParam[7];
                        conf_UdpInfoPort.Text = GlobalVariables.appUdpInfoPort;
                        GlobalVariables.appUdpInfoInterval = Convert.ToInt32(valuesParam[8], new CultureInfo("en-US"));
                        conf_UdpInfoTimer.Text = GlobalVariables.appUdpInfoInterval.ToString();

                        // Only exactly "1" turns the LED switch on. The resulting Toggled event is
                        // ignored because the guard flag is false here.
                        GlobalVariables.confUseInternalLED = valuesParam[9] == "1";
                        conf_InternalLed.IsToggled = GlobalVariables.confUseInternalLED;

                        GlobalVariables.confLocalSerialNumber = valuesParam[10];
                        conf_ModuleSN.Text = GlobalVariables.confLocalSerialNumber;
                    }
                    _pageInitialized = true;
                    break;

                case "ACQ SNSN":
                    // Each ACQ case disables the Set button whose command it acknowledges and
                    // echoes the parameter the module returned.
                    IsEnabledButtModuleSn = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Sériové číslo: " + parameter, "ROZUMÍM");
                    break;

                case "ACQ TMPH":
                    IsEnabledButtMinTargetTemp = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Minimální teplota: " + parameter + "°C", "ROZUMÍM");
                    break;

                case "ACQ TMPC":
                    IsEnabledButtMaxTargetTemp = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Maximální teplota: " + parameter + "°C", "ROZUMÍM");
                    break;

                case "ACQ RUNT":
                    IsEnabledButtMinRunTime = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Minimální doba běhu ohřevu: " + parameter + "s", "ROZUMÍM");
                    break;

                case "ACQ STPT":
                    IsEnabledButtMinStopTime = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Minimální doba vypnutí ohřevu: " + parameter + "s", "ROZUMÍM");
                    break;

                case "ACQ ESPL":
                    IsEnabledButtInternalLed = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Používání vestavěné LED: " + parameter, "ROZUMÍM");
                    break;

                case "ACQ RUNC":
                    IsEnabledButtMinRunTime2 = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Minimální doba běhu chlazaní: " + parameter + "s", "ROZUMÍM");
                    break;

                case "ACQ STPC":
                    IsEnabledButtMinStopTime2 = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Minimální doba vypnutí chlazení: " + parameter + "s", "ROZUMÍM");
                    break;

                case "ACQ UDIP":
                    IsEnabledButtUdpInfoIp = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n IP adresa pro odeslání INFO zprávy: " + parameter, "ROZUMÍM");
                    break;

                case "ACQ UDPN":
                    IsEnabledButtUdpInfoPort = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Číslo portu pro odeslání INFO zprávy: " + parameter, "ROZUMÍM");
                    break;

                case "ACQ INFI":
                    IsEnabledButtUdpInfoTimer = false;
                    CommonFunc.ShowAlertNoAsync("INFO", "Do modulu byla uložena nová hodnota:\n\n Interval mezi odesláním INFO zprávy: " + parameter + "s", "ROZUMÍM");
                    break;


                // Acknowledgements for the three reset buttons, which have no button state to
                // update.
                case "ACQ TMP1":
                    CommonFunc.ShowAlertNoAsync("INFO", "Byly odstraněny informace o mimimální a maximální teplotě pro čidlo číslo 1", "ROZUMÍM");
                    break;
                case "ACQ TMP2":
                    CommonFunc.ShowAlertNoAsync("INFO", "Byly odstraněny informace o mimimální a maximální teplotě pro čidlo číslo 2", "ROZUMÍM");
                    break;
                case "ACQ TOTT":
                    CommonFunc.ShowAlertNoAsync("INFO", "Byly vynulovány informace o celkové době běhu celého modulu.", "ROZUMÍM");
                    break;
            }
        }
        catch (Exception ex)
        {
            // Reports the failing method, the stack trace and the message, then logs the same
            // three values.
            CommonFunc.ShowAlert("CHYBA", ex.TargetSite + "\n\n" + ex.StackTrace + "\n\n" + ex.Message, "OK");
            Console.WriteLine("Exception Catched {0}/{1}/{2} ", ex.TargetSite, ex.StackTrace, ex.Message);
        }
        return (currentColorOn);
    }

    /// <summary>
    /// Raised by UdpToModule when replies arrive. It processes queued replies one at a time until
    /// UdpRespAvailable reports none left.
    /// </summary>
    void UtmsModule_UdpJustReceivedConfig(object sender, EventArgs e)
    {
        Console.WriteLine("UDP Just received Config method STARTED:");

        // A local copy lets the loop keep working on the same instance even if
        // ContentPage_Disappearing clears the field meanwhile.
        var utmsModuleConfig = _utmsModuleConfig;
        if (utmsModuleConfig != null)
        {
            while (utmsModuleConfig.UdpRespAvailable())
            {
                ProcessClientUdpResponse(utmsModuleConfig.GetUdpResp());
            }
        }
    }


    /// <summary>
    /// Recreated on each appearance from the current confIP and confPort, so changes to those
    /// fields take effect the next time the page appears. The RES CONF reply then fills the module
    /// fields through ProcessClientUdpResponse.
    /// </summary>
    async void ContentPage_Appearing(object sender, EventArgs e)
    {
        Console.WriteLine("AppConfig APPEARED");
        if (GlobalVariables.connectedToLocalModule == true)
        {
            Console.WriteLine("\tConnected to module");
            _utmsModuleConfig = new UdpToModule(GlobalVariables.confIP, Convert.ToInt32(GlobalVariables.confPort));
            _utmsModuleConfig.UdpJustReceived += UtmsModule_UdpJustReceivedConfig;
            await _utmsModuleConfig.SendUdp("GET CONF", "RES CONF");
        }
    }

    /// <summary>
    /// Detaches the handler before dropping the reference, so the old instance no longer calls into
    /// this page.
    /// </summary>
    void ContentPage_Disappearing(object sender, EventArgs e)
    {
        Console.WriteLine("AppConfig DISAPPEARED");
        if (_utmsModuleConfig != null)
        {
            Console.WriteLine("\tutmsModuleConfig to null");
            _utmsModuleConfig.UdpJustReceived -= UtmsModule_UdpJustReceivedConfig;
            _utmsModuleConfig = null;
        }
    }
    
    /// <summary>
    /// The ACQ TOTT, ACQ TMP1 and ACQ TMP2 replies are confirmed with an alert in
    /// ProcessClientUdpResponse.
    /// </summary>
    async void ResetTotalRunTimeClicked(object sender, EventArgs e)
    {
        await _utmsModuleConfig.SendUdp("RST TOTT", "ACQ TOTT");
    }
    
    async void ResetTemp1Clicked(object sender, EventArgs e)
    {
        await _utmsModuleConfig.SendUdp("RST TMP1", "ACQ TMP1");
    }
    
    async void ResetTemp2Clicked(object sender, EventArgs e)
    {
        await _utmsModuleConfig.SendUdp("RST TMP2", "ACQ TMP2");
    }

    async void ResetModuleClicked(object sender, EventArgs e)
    {
        // DisplayAlert returns true only for the OK button, so NE cancels without sending
        // anything.
        if (await App.Current.MainPage.DisplayAlert($"ŽÁDOST O POTVRZENÍ AKCE", $"Chystáte se restartovat firmware v připojením modulu.\n\nOpravdu mám provést jeho restart?", "OK", "NE"))
        {
            await _utmsModuleConfig.SendUdp("APP RSTR", "ACQ RSTR");
        }
    }  

    async void ResetModuleConfigClicked(object sender, EventArgs e)
    {
        // Same confirmation flow; going by the dialog text, APP RSTC restarts the module into
        // configuration mode.
        if (await App.Current.MainPage.DisplayAlert($"ŽÁDOST O POTVRZENÍ AKCE", $"Chystáte se restartovat firmware připojením modulu v režimu KONFIGURACE.\n\nOpravdu mám provést jeho restart?", "OK", "NE"))
        {
            await _utmsModuleConfig.SendUdp("APP RSTC", "ACQ RSTC");   
        }
    }  
}
