/*
 * Shows the latest state of a climate unit: two temperatures with their minimum, maximum and when
 * each occurred, the set temperature range, relay states, door state and run times. The data comes
 * from one of two sources. One is a server query for the last history record. The other is used
 * once a module on the local network answers a UDP "WHO AREU" with "I AM UTMS…": a "GET STTS"
 * request, whose "RES STTS" reply is parsed. Both paths write raw strings through the same
 * property setters, which parse them into shared GlobalVariables fields and raise change
 * notifications. Getters format those fields for the XAML bindings. Appearing starts a one-second
 * countdown timer and creates the UDP module, and disappearing tears both down.
 */
using System.Globalization;
using FENVORIO.Properties;
using System.Collections.ObjectModel;
using Syncfusion.Maui.Charts;
using FENVORIO.Models;


namespace FENVORIO;

public partial class FirstPage : ContentPage
{
    #region attributes

    /// <summary>
    /// Degree-Celsius suffix appended to every temperature text.
    /// </summary>
    const string stC = "\u00b0" + "C";


    /// <summary>
    /// Backing field for the text that tells the user whether values come from the server or from a
    /// directly connected module.
    /// </summary>
    private string _textDispValueSource = string.Empty;

    /// <summary>
    /// Created in ContentPage_Appearing with a one-second period and disposed in
    /// ContentPage_Disappearing. Its callback runs on a thread-pool thread, not the UI thread.
    /// </summary>
    System.Threading.Timer _timer;
    /// <summary>
    /// Ticks counted since the last automatic refresh; ButtRefText shows the configured interval
    /// minus this value.
    /// </summary>
    int _timerCounter;
    /// <summary>
    /// Created on appearing and set to null on disappearing; every use checks for null because
    /// replies and timer ticks can arrive after the page has gone.
    /// </summary>
    private UdpToModule _utmsModule;

    #endregion

    #region object properties

    /// <summary>
    /// Cleared and refilled by RefreshChart from the last server history records.
    /// </summary>
    public ObservableCollection<ChartItem> ChartItems { get; set; } = new ObservableCollection<ChartItem>();

    #endregion

    #region instance constructors

    public FirstPage()
    {   
        InitializeComponent();

        // The page is its own binding source, so the XAML binds directly to the properties below.
        BindingContext = this;

        // Loads the stored configuration and fills the readings with placeholder values, which the
        // bound texts show until the first refresh writes real data.
        InitGlobalVariables();

        _timerCounter = 0;

        BottomLine = Properties.Resources.App_Version;
        // BottomLine is a plain auto-property that raises no notification, so the change is raised
        // here by hand.
        OnPropertyChanged(nameof(BottomLine));

    }

    /// <summary>
    /// The reply is not returned here; it arrives later through UdpJustReceived and is handled by
    /// the "RES STTS" case of ProcessClientUdpResponse.
    /// </summary>
    private async void GetModuleStatus()
    {
        if (_utmsModule != null)
        {
            await _utmsModule.SendUdp("GET STTS", "RES STTS");
        }
    }

    /// <summary>
    /// Runs once per second. Example: with a local interval of 10, the tenth tick gives 10 − 10 =
    /// 0, so the counter resets and the main values are reloaded. The chart is reloaded only by the
    /// button and on appearing.
    /// </summary>
    private void TimerElapsed(object state)
    {
        _timerCounter++;

        int nextRefreshIn;

        // The local-module and server modes each have their own interval, counted in timer ticks
        // of one second.
        nextRefreshIn = GlobalVariables.connectedToLocalModule ? GlobalVariables.confRefreshLocalInterval : GlobalVariables.confRefreshInterval;
        nextRefreshIn -= _timerCounter;

        // Re-raised on every tick so the refresh button shows a live countdown.
        OnPropertyChanged(nameof(ButtRefText));

        if (nextRefreshIn <= 0)
        {
            _timerCounter = 0;
            RefreshMainPage();
        }
    }

    /// <summary>
    /// GetFromPreferences runs first so the stored configuration is loaded before the reading
    /// fields are overwritten with fixed starting values.
    /// </summary>
    private void InitGlobalVariables()
    {
        GlobalVariables.GetFromPreferences();

        // The page starts in server mode; only an "I AM UTMS" reply switches it to local mode.
        GlobalVariables.connectedToLocalModule = false;

        GlobalVariables.currentTemp1 = 15.0f;
        GlobalVariables.currentTemp2 = 4.0f;

        GlobalVariables.minimalT1 = 5.0f;
        GlobalVariables.minimalT1dt = DateTime.Now;

        GlobalVariables.maximalT1 = 35.0f;
        GlobalVariables.maximalT1dt = DateTime.Now;

        GlobalVariables.minimalT2 = 5.0f;
        GlobalVariables.minimalT2dt = DateTime.Now;

        GlobalVariables.maximalT2 = 35.0f;
        GlobalVariables.maximalT2dt = DateTime.Now;

        // These go through the setters, so the strings are parsed with en-US rules into
        // minSetTemperature and maxSetTemperature.
        MinSetTemperature = "4";
        MaxSetTemperature = "35";

        GlobalVariables.totalRunTime = 1000;
        GlobalVariables.rele1RunTime = 0;
        GlobalVariables.rele2RunTime = 0;

        GlobalVariables.rele1IsOn = false;
        GlobalVariables.rele2IsOn = false;
        GlobalVariables.doorIsOpen = false;

    }

    /// <summary>
    /// Re-raises change notifications so the bindings re-read GlobalVariables. The setters already
    /// notify one by one; this covers values that were changed without going through them.
    /// </summary>
    private void RefreshPage()
    {
        OnPropertyChanged(nameof(TextTemperature1));
        OnPropertyChanged(nameof(TextTemp1Min));
        OnPropertyChanged(nameof(TextTemp1MinDate));
        OnPropertyChanged(nameof(TextTemp1Max));
        OnPropertyChanged(nameof(TextTemp1MaxDate));

        OnPropertyChanged(nameof(TextTemperature2));
        OnPropertyChanged(nameof(TextTemp2Min));
        OnPropertyChanged(nameof(TextTemp2MinDate));
        OnPropertyChanged(nameof(TextTemp2Max));
        OnPropertyChanged(nameof(TextTemp2MaxDate));

        OnPropertyChanged(nameof(TextRele1Status));
        OnPropertyChanged(nameof(TextTotalRunTime));
        OnPropertyChanged(nameof(TextRele1PercentRunTime));

    }

    #endregion

    #region door visibility properties
    /// <summary>
    /// Both flags derive from TextDoorStatus, whose setter also raises change notifications for
    /// them, so exactly one of the two views is visible.
    /// </summary>
    public bool VisibleIfDoorIsClose => (TextDoorStatus == "CLOSE");
    public bool VisibleIfDoorIsOpen => (TextDoorStatus == "OPEN");
    #endregion

    #region properties visible to XAML

    /// <summary>
    /// Example: with a server interval of 30 and a counter of 12, the button reads "Aktualizovat
    /// (18)".
    /// </summary>
    public string ButtRefText => $"Aktualizovat ({((GlobalVariables.connectedToLocalModule) ? GlobalVariables.confRefreshLocalInterval : GlobalVariables.confRefreshInterval) - _timerCounter})";
    public string TextDispValueSource
    {
        get => _textDispValueSource;
        set
        {
            _textDispValueSource = value;
            OnPropertyChanged(nameof(TextDispValueSource));
        }
    }

    /// <summary>
    /// The getter shows the whole range ("min 4 °C - max 35 °C"), but the setter takes only a bare
    /// number and stores the minimum. On a parse failure the setter logs, alerts and keeps the old
    /// value.
    /// </summary>
    public string MinSetTemperature
    {
        get => $"min {GlobalVariables.minSetTemperature} {stC} - max {GlobalVariables.maxSetTemperature} {stC}";
        set
        {
            try
            {
                // The en-US culture fixes '.' as the decimal separator, whatever the device
                // locale, so strings from the server or module parse the same everywhere.
                GlobalVariables.minSetTemperature = Convert.ToSingle(value, new CultureInfo("en-US"));
                OnPropertyChanged(nameof(MinSetTemperature));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("Chyba", e.Message);
            }
        }
    }

    public string MaxSetTemperature
    {
        // The max string has no space before the unit and no range text, unlike MinSetTemperature.
        get => GlobalVariables.maxSetTemperature.ToString() + stC;
        set
        {
            try
            {
                GlobalVariables.maxSetTemperature = Convert.ToSingle(value, new CultureInfo("en-US"));
                OnPropertyChanged(nameof(MaxSetTemperature));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(MaxSetTemperature)}\n\n{e.Message}");
            }
        }
    }

    /// <summary>
    /// The setter receives a date field from the server record in RefreshMainPage, and
    /// DateTime.Now.ToString() in the UDP path; both go through CommonFunc.DtFromSqlDateTime.
    /// </summary>
    public string TextLastDateTime
    {
        get => GlobalVariables.currentDateTime.ToString();
        set
        {
            try
            {
                GlobalVariables.currentDateTime = CommonFunc.DtFromSqlDateTime(value);
                OnPropertyChanged(nameof(TextLastDateTime));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextLastDateTime)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemperature1
    {
        // Concatenating a float formats it with the current culture, so the shown decimal
        // separator can differ from the en-US one used when parsing.
        get => GlobalVariables.currentTemp1 + stC;
        set
        {
            try
            {
                GlobalVariables.currentTemp1 = Convert.ToSingle(value, new CultureInfo("en-US"));
                OnPropertyChanged(nameof(TextTemperature1));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemperature1)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemp1MinDate
    {
        // The getter uses the default DateTime.ToString format of the current culture.
        get => GlobalVariables.minimalT1dt.ToString();
        set
        {
            try
            {
                GlobalVariables.minimalT1dt = CommonFunc.DtFromSqlDateTime(value);
                OnPropertyChanged(nameof(TextTemp1MinDate));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemp1MinDate)}\n\n{e.Message}");
            }
        }
    }

    /// <summary>
    /// Like the other temperature setters, this one parses an en-US number. A failure shows an
    /// alert naming the property and leaves the stored value unchanged.
    /// </summary>
    public string TextTemp1Min
    {
        get => "min = " + GlobalVariables.minimalT1 + stC;
        set
        {
            try
            {
                GlobalVariables.minimalT1 = Convert.ToSingle(value, new CultureInfo("en-US"));
                OnPropertyChanged(nameof(TextTemp1Min));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemp1Min)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemp1MaxDate
    {
        get => GlobalVariables.maximalT1dt.ToString();
        set
        {
            try
            {
                GlobalVariables.maximalT1dt = CommonFunc.DtFromSqlDateTime(value);
                OnPropertyChanged(nameof(TextTemp1MaxDate));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemp1MaxDate)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemp1Max
    {
        get => "max = " + GlobalVariables.maximalT1 + stC;
        set
        {
            try
            {
                GlobalVariables.maximalT1 = Convert.ToSingle(value, new CultureInfo("en-US"));
                OnPropertyChanged(nameof(TextTemp1Max));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemp1Max)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemperature2
    {
        get => GlobalVariables.currentTemp2 + stC;
        set
        {
            try
            {
                GlobalVariables.currentTemp2 = Convert.ToSingle(value, new CultureInfo("en-US"));
                OnPropertyChanged(nameof(TextTemperature2));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemperature2)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemp2MinDate
    {
        get => GlobalVariables.minimalT2dt.ToString();
        set
        {
            try
            {
                GlobalVariables.minimalT2dt = CommonFunc.DtFromSqlDateTime(value);
                OnPropertyChanged(nameof(TextTemp2MinDate));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemp2MinDate)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemp2Min
    {
        get => "min = " + GlobalVariables.minimalT2 + stC;
        set
        {
            try
            {
                GlobalVariables.minimalT2 = Convert.ToSingle(value, new CultureInfo("en-US"));
                OnPropertyChanged(nameof(TextTemp2Min));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemp2Min)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemp2MaxDate
    {
        get => GlobalVariables.maximalT2dt.ToString();
        set
        {
            try
            {
                GlobalVariables.maximalT2dt = CommonFunc.DtFromSqlDateTime(value);
                OnPropertyChanged(nameof(TextTemp2MaxDate));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemp2MaxDate)}\n\n{e.Message}");
            }
        }
    }

    public string TextTemp2Max
    {
        get => "max = " + GlobalVariables.maximalT2 + stC;
        set
        {
            try
            {
                GlobalVariables.maximalT2 = Convert.ToSingle(value, new CultureInfo("en-US"));
                OnPropertyChanged(nameof(TextTemp2Max));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTemp2Max)}\n\n{e.Message}");
            }
        }
    }

    /// <summary>
    /// Only "1" or "ON" turns the relay on; any other string, including null, stores off.
    /// </summary>
    public string TextRele1Status
    {
        get => GlobalVariables.rele1IsOn ? "ON" : "OFF";
        set
        {
            try
            {
                GlobalVariables.rele1IsOn = (value == "1" || value == "ON");
                OnPropertyChanged(nameof(TextRele1Status));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextRele1Status)}\n\n{e.Message}");
            }
        }
    }

    public string TextRele2Status
    {
        get => GlobalVariables.rele2IsOn ? "ON" : "OFF";
        set
        {
            try
            {
                GlobalVariables.rele2IsOn = (value == "1" || value == "ON");
                OnPropertyChanged(nameof(TextRele2Status));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextRele2Status)}\n\n{e.Message}");
            }
        }
    }
    /// <summary>
    /// Only "1" or "OPEN" marks the door open. The two visibility properties are re-raised because
    /// they are computed from this one.
    /// </summary>
    public string TextDoorStatus
    {
        get => GlobalVariables.doorIsOpen ? "OPEN" : "CLOSE";
        set
        {
            try
            {
                GlobalVariables.doorIsOpen = (value == "1" || value == "OPEN");
                OnPropertyChanged(nameof(TextDoorStatus));
                OnPropertyChanged(nameof(VisibleIfDoorIsClose));
                OnPropertyChanged(nameof(VisibleIfDoorIsOpen));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextDoorStatus)}\n\n{e.Message}");
            }
        }
    }
    public string TextTotalRunTime
    {
        get
        {
            // The stored value is in seconds. Example: 93784 s gives 1 day, 2 h, 3 min, 4 s, which
            // is shown as "1 den 2h 3min 4s".
            TimeSpan ts = new TimeSpan(0, 0, GlobalVariables.totalRunTime);
            string trDnu = "dnů";
            // Czech plural of "day": 1 gives "den", 2 to 4 give "dny", and 0 or 5 and more keep
            // "dnů".
            if (ts.Days == 1) trDnu = "den";
            if (ts.Days > 1 && ts.Days < 5) trDnu = "dny";
            return $"Celková doba běhu\n{ts.Days} {trDnu} {ts.Hours}h {ts.Minutes}min {ts.Seconds}s";
        }
        set
        {
            try
            {
                // Convert.ToInt32 uses the current culture and throws on non-integer text; the
                // catch then leaves the old total in place.
                GlobalVariables.totalRunTime = Convert.ToInt32(value);
                OnPropertyChanged(nameof(TextTotalRunTime));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextTotalRunTime)}\n\n{e.Message}");
            }
        }
    }
    public string TextRele1PercentRunTime
    {
        get
        {
            // Run time as a share of the total. Example: 250 s of 1000 s gives 25.00. A relay time
            // of zero skips the division and shows 0.00.
            float rtDbPr = 0.0f;
            if (GlobalVariables.rele1RunTime != 0)
            {
                rtDbPr = ((GlobalVariables.rele1RunTime * 100.0f) / GlobalVariables.totalRunTime);
            }
            return $"Zapnuto {rtDbPr:0.00} % celkové doby.";
        }
        set
        {
            try
            {
                // The setter stores raw seconds, while the getter shows a percentage of
                // totalRunTime.
                GlobalVariables.rele1RunTime = Convert.ToInt32(value);
                OnPropertyChanged(nameof(TextRele1PercentRunTime));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextRele1PercentRunTime)}\n\n{e.Message}");
            }
        }
    }
    public string TextRele2PercentRunTime
    {
        get
        {
            float rtDbPr = 0.0f;
            if (GlobalVariables.rele2RunTime != 0)
            {
                rtDbPr = ((GlobalVariables.rele2RunTime * 100.0f) / GlobalVariables.totalRunTime);
            }
            return $"Zapnuto {rtDbPr:0.00} % celkové doby.";
        }
        set
        {
            try
            {
                GlobalVariables.rele2RunTime = Convert.ToInt32(value);
                OnPropertyChanged(nameof(TextRele2PercentRunTime));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CommonFunc.ShowAlert("CHYBA", $"V metodě: {nameof(TextRele2PercentRunTime)}\n\n{e.Message}");
            }
        }
    }

    public string BottomLine { get; set; }

    #endregion properties XAML


    #region events

    #region xaml updatable events

    #region for toolbar and for buttons

    void ToolbarSetup_Clicked(System.Object sender, System.EventArgs e)
    {
        
        // Not awaited; the configuration page is pushed onto this page's navigation stack.
        Navigation.PushAsync(new AppConfig());
    }

    /// <summary>
    /// A manual refresh reloads the chart as well, which the timer does not. The countdown counter
    /// is not reset.
    /// </summary>
    private void buttRefresh_Clicked(object sender, EventArgs e)
    {
        RefreshMainPage();
        RefreshChart();
    }
    #endregion for toolbar and for buttons

    #region refreshing methods
    /// <summary>
    /// In local mode this only sends the status request, and the reply updates the values later. In
    /// server mode it awaits the query for the newest history record and parses the text held by
    /// SQL_Interface.LastResponse line by line.
    /// </summary>
    async void RefreshMainPage()
    {
        if (GlobalVariables.connectedToLocalModule)
        {
            GetModuleStatus();
        }
        else
        {
            var SqlRequestRecResult = await SqlStatements.AsyncGetLastHistoryRecord(GlobalVariables.confSerialNumber);
            if (SqlRequestRecResult)
            {
                var reader = new StringReader(SQL_Interface.LastResponse());
                string sLine;

                while ((sLine = reader.ReadLine()) != null)
                {
                    // Example header "Selected record(s):Fields count 21:…": the text after "count
                    // " up to the next ':' is "21".
                    if (sLine.StartsWith("Selected record(s):Fields count"))
                    {
                        sLine = sLine.Substring(sLine.IndexOf("count") + 6);
                        Int16 indx = Convert.ToInt16(sLine.Split(':')[0]);
                    }
                    if (sLine.StartsWith("RECORD"))
                    {
                        // Drops the record prefix up to the first ':'; the rest is a ';'-separated
                        // field list, so "RECORD 1:a;b;c" becomes "a;b;c".
                        sLine = sLine.Substring(sLine.IndexOf(":") + 1);
                        string[] resLine = sLine.Split(';');

                        // An upper bound above 19 means at least 21 fields, since index 20 (door)
                        // is read. Shorter records are ignored without a message.
                        if (resLine.GetUpperBound(0) > 19)
                        {
                            // Each assignment runs its own setter, which parses and catches its
                            // own failure, so one bad field raises an alert while the remaining
                            // fields are still applied.
                            TextLastDateTime = resLine[1];
                            MinSetTemperature = resLine[2];
                            MaxSetTemperature = resLine[3];
                            TextTemperature1 = resLine[4];
                            TextTemperature2 = resLine[5];
                            TextTemp1Min = resLine[6];
                            TextTemp1Max = resLine[7];
                            TextTemp1MinDate = resLine[8];
                            TextTemp1MaxDate = resLine[9];
                            TextTemp2Min = resLine[10];
                            TextTemp2Max = resLine[11];
                            TextTemp2MinDate = resLine[12];
                            TextTemp2MaxDate = resLine[13];
                            TextRele1Status = resLine[14];
                            TextRele2Status = resLine[15];
                            TextTotalRunTime = resLine[16];
                            TextRele1PercentRunTime = resLine[17];
                            TextDoorStatus = resLine[20];
                        }
                    }
                }
            }

        }
        // In local mode this runs right after sending, before any reply, so it re-shows the values
        // already held.
        RefreshPage();
    }

    async void RefreshChart()
    {
        try
        {
            // Cleared before the query, so a failed query leaves the chart empty rather than
            // showing old data.
            ChartItems.Clear();

            var SqlRequestRecResult = await SqlStatements.AsyncGetLastXXHistoryRecords(GlobalVariables.confMainPageChartValueCount, GlobalVariables.confSerialNumber);
            if (SqlRequestRecResult)
            {

                var reader = new StringReader(SQL_Interface.LastResponse());
                string sLine;

                while ((sLine = reader.ReadLine()) != null)
                {
                    if (sLine.StartsWith("Selected record(s):Fields count"))
                    {
                        sLine = sLine.Substring(sLine.IndexOf("count") + 6);
                        Int32 indx = Convert.ToInt32(sLine.Split(':')[0]);
                    }
                    if (sLine.StartsWith("RECORD"))
                    {
                        sLine = sLine.Substring(sLine.IndexOf(":") + 1);
                        string[] resLine = sLine.Split(';');

                        // An upper bound above 3 means at least 5 fields, because index 4 is read.
                        // A parse error in any field jumps to the catch, and the points added so
                        // far remain in the chart.
                        if (resLine.GetUpperBound(0) > 3)
                        {
                            // The date field goes through Convert.ToDateTime with the current
                            // culture, while the four temperatures are parsed with en-US rules.
                            ChartItems.Add(new ChartItem
                            {
                                DateTime = Convert.ToDateTime(resLine[0]),
                                TempSet = Convert.ToSingle(resLine[1], new CultureInfo("en-US")),
                                TempIn = Convert.ToSingle(resLine[2], new CultureInfo("en-US")),
                                TempOut = Convert.ToSingle(resLine[3], new CultureInfo("en-US")),
                                TempSetHigh = Convert.ToSingle(resLine[4], new CultureInfo("en-US"))
                            }
                                );
                        }

                    }
                }
            }
            // The collection already reports its own item changes; this also tells the bindings
            // that the ChartItems property itself changed.
            OnPropertyChanged(nameof(ChartItems));
        }
        catch (Exception ex)
        {
            await CommonFunc.ShowAlert("CHYBA v RefreshChart", ex.Message);
        }

    }
    #endregion refreshing methods

    #region go to chartpage
    void buttChartPressed(System.Object sender, System.EventArgs e)
    {
        // The chart page is wrapped in its own NavigationPage before being pushed.
        Navigation.PushAsync(new NavigationPage(new ChartPage()));
    }
    #endregion 

    #endregion xaml updatable events

    #region data processing

    /// <summary>
    /// Splits a module reply into a command word and a value list, then applies the value list by
    /// command. "I AM" identifies the module; "RES STTS" carries the status fields.
    /// </summary>
    private async Task ProcessClientUdpResponse(string udpResp)
    {
        try
        {
            Console.WriteLine("Process UDP UTMS Response: " + udpResp);

            int colIndex = CommonFunc.IndexOfRepeatedChar(udpResp, ' ', 2);

            string reqWord = string.Empty;
            string valueText = string.Empty;
            string[] recText;

            // The command word is taken only when colIndex lies between 4 and 8; otherwise reqWord
            // stays empty and no case matches. In "RES STTS …" the second space is at index 8.
            if (colIndex > 3 && colIndex < 9)
            {
                reqWord = udpResp.Substring(0, colIndex).Trim();
                valueText = udpResp.Substring(colIndex).Trim();
            }

            //remove last #
            if (valueText.EndsWith('#'))
            {
                valueText = valueText.Substring(0, valueText.Length - 1);
            }

            // Commas and '=' both become ';', so the array holds keys and values as separate
            // entries. For example, "x=1,y=2" becomes ["x","1","y","2"], and the indexes below
            // count every such entry.
            valueText = valueText.Replace(',', ';');
            valueText = valueText.Replace('=', ';');

            recText = valueText.Split(';');


            switch (reqWord)
            {
                case "I AM":
                    // The module must introduce itself with a value starting with "UTMS"; any
                    // other name is rejected below.
                    if (valueText.StartsWith("UTMS"))
                    {
                        string localSerialNumber = CommonFunc.GetSnFromText(valueText);

                        TextDispValueSource = $"Propojeno přímo s modulem. SN[{localSerialNumber}]\nIP:{GlobalVariables.confIP}";

                        GlobalVariables.connectedToLocalModule = true;

                        // If the serial number differs from the configured one, the user is asked
                        // whether to adopt it. The flag is set before the dialog opens, the loop
                        // polls every 100 ms until it is cleared, and the choice is then read from
                        // AlertAnswer.
                        if (localSerialNumber != GlobalVariables.confSerialNumber)
                        {
                            CommonFunc.AlertWaitingForAnswer = true;
                            CommonFunc.AnswerAlertNoAsync("UPOZORNĚNÍ", "Sériové číslo přímo připojeního modulu je jiné, než sériové číslo uložené v konfiguraci.\n\nPokud to tak zůstane, budou se v grafech zobrazovat hodnoty modulu v konfiguraci a měřené hodndoty z přímo připojeného modulu.\n\nMám sjednotit sériová čísla podle připojeného modulu?", "ANO", "NE");
                            while (CommonFunc.AlertWaitingForAnswer)
                            {
                                await Task.Delay(100);
                            }

                            if (CommonFunc.AlertAnswer)
                            {
                                GlobalVariables.confSerialNumber = localSerialNumber;
                                // Saves the adopted serial number so later server queries and
                                // charts use the directly connected module.
                                GlobalVariables.SetToPreferences();
                            }
                        }

                        // Once the module is identified, its status is requested at once instead
                        // of waiting for the timer.
                        GetModuleStatus();
                    }
                    else
                    {
                        // With the wrong name the page stays in server mode.
                        GlobalVariables.connectedToLocalModule = false;
                        CommonFunc.ShowAlertNoAsync("CHYBA", "Při inicializaci modulu UTMS. Modul se představil špatným jménem.");
                        return;
                    }
                    break;


                case "RES STTS":
                    // An upper bound above 23 means at least 25 entries, because index 24 (door)
                    // is read. Shorter replies are ignored.
                    if (recText.GetUpperBound(0) > 23)
                    {
                        // The module sends no timestamp, so the time of receipt becomes the
                        // reading time and the base for the min and max times.
                        DateTime dtI = DateTime.Now;

                        TextLastDateTime = dtI.ToString();
                        MaxSetTemperature = recText[1];
                        MinSetTemperature = recText[0];


                        TextTemperature1 = recText[2];
                        TextTemperature2 = recText[4];

                        TextTemp1Min = recText[10];
                        TextTemp1Max = recText[12];

                        var dtDt = dtI.AddSeconds(-1 * Convert.ToDouble(recText[11]));
                        TextTemp1MinDate = dtDt.ToString();

                        dtDt = dtI.AddSeconds(-1 * Convert.ToDouble(recText[13]));
                        TextTemp1MaxDate = dtDt.ToString();

                        TextTemp2Min = recText[14];
                        TextTemp2Max = recText[16];

                        dtDt = dtI.AddSeconds(-1 * Convert.ToDouble(recText[15]));                       
                        TextTemp2MinDate = dtDt.ToString();

                        dtDt = dtI.AddSeconds(-1 * Convert.ToDouble(recText[17]));
                        TextTemp2MaxDate = dtDt.ToString();

                        TextRele1Status = recText[7];
                        TextRele2Status = recText[9];

                        TextTotalRunTime = recText[20];

                        // Entries 18 and 19 are relay run times in seconds, shown as percentages
                        // of entry 20.
                        TextRele1PercentRunTime = recText[18];
                        TextRele2PercentRunTime = recText[19];

                        TextDoorStatus = recText[24];
                    }
                    break;
            }
        }
        catch (Exception e)
        {
            // Blocks until the alert task completes, then logs the failing method, stack trace and
            // message.
            CommonFunc.ShowAlert("CHYBA", $"{e.TargetSite}\n\n{e.StackTrace}\n\n{e.Message}").Wait();
            Console.WriteLine("Exception Catched {0}/{1}/{2} ", e.TargetSite, e.StackTrace, e.Message);
        }
    }

    #endregion data processing

    #region program events handling

    private void ContentPage_Appearing(object sender, EventArgs e)
    {
        Console.WriteLine("FirstPage APPEARED");

        // Server mode is assumed again every time the page appears; only a new "I AM" reply
        // switches back to local mode.
        GlobalVariables.connectedToLocalModule = false;
        TextDispValueSource = $"Data uložená na serveru.\nKlimatizační jednotka: SN:{GlobalVariables.confSerialNumber}";

        // A due time of 0 fires the first tick immediately, then every 1000 ms.
        _timer = new System.Threading.Timer(TimerElapsed, null, 0, 1000);

        // Built from the configured IP and port; the port string is converted to an int here.
        _utmsModule = new UdpToModule(GlobalVariables.confIP, Convert.ToInt32(GlobalVariables.confPort));
        _utmsModule.UdpJustReceived += UtmsModule_UdpJustReceived;
        
        // Not awaited, so the Appearing handler returns before any refresh starts.
        RefreshAfterAppearing();
    }

    private async Task RefreshAfterAppearing()
    {
        // The short delay lets the Appearing handler finish before the network work begins.
        await Task.Delay(10);
        RefreshMainPage();
        RefreshChart();

        if (_utmsModule != null)
        {
            // The identification request; the "I AM" reply is handled in ProcessClientUdpResponse
            // and can switch the page to local mode.
            await _utmsModule.SendUdp("WHO AREU", "I AM");
        }

    }

    /// <summary>
    /// Drains every queued reply. The field is copied into a local first so the loop keeps a valid
    /// reference even if Disappearing sets _timer's partner field to null meanwhile. Each response
    /// task is not awaited.
    /// </summary>
    private void UtmsModule_UdpJustReceived(object sender, EventArgs e)
    {
        Console.WriteLine($"UDP Just received:");
        var utmsModule = _utmsModule;
        if (utmsModule != null)
        {
            while (utmsModule.UdpRespAvailable())
            {
                ProcessClientUdpResponse( utmsModule.GetUdpResp());
            }
        }
    }

    private void ContentPage_Disappearing(object sender, EventArgs e)
    {
        Console.WriteLine("FirstPage DISAPPEARED");

        if (_timer != null)
        {
            // The timer is disposed but the field is kept; Appearing replaces it with a new timer.
            _timer.Dispose();
        }

        if (_utmsModule != null)
        {
            Console.WriteLine($"\tutmsModule to null");
            // Unsubscribing stops late replies from updating a page that is no longer shown.
            _utmsModule.UdpJustReceived -= UtmsModule_UdpJustReceived;
            _utmsModule = null;
        }
        
    }


    private void BoxView_Loaded(object sender, EventArgs e)
    {
        Console.WriteLine("Last Box View Loaded");

        _ = _utmsModule ?? null;
    }

    #endregion
    #endregion events
}
