/*
 * Loads temperature history records for the configured serial number and shows them as chart
 * items. The date and time pickers choose the range; a checkbox chooses the whole history instead.
 * Both refresh paths read the last SQL response line by line: a header line gives the record count
 * shown in the title, and each RECORD line becomes one DetailChartItem. The flag_CheckChange field
 * is cleared while a refresh runs, so the picker handlers ignore those changes and only user edits
 * reveal the refresh button.
 */
using FENVORIO.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using Syncfusion.Maui.Charts;

namespace FENVORIO;

/// <summary>
/// Stránka detailního grafu
/// </summary>
public partial class ChartPage : ContentPage
{
    /// <summary>
    /// The page is its own BindingContext, so the chart binds here; both refresh methods clear and
    /// refill this collection, then raise a change notification for it.
    /// </summary>
    public ObservableCollection<DetailChartItem> DetailChartItems { get; set; } = [];

    /// <summary>
    /// While false, the date and time change handlers do nothing, so setting the pickers from code
    /// neither shows the refresh button nor unchecks the all-data option.
    /// </summary>
    private bool flag_CheckChange = false;
    /// <summary>
    /// These start at the opposite extremes so that the first record scanned in RefreshAllChartData
    /// becomes both the minimum and the maximum.
    /// </summary>
    private DateTime dtFrom = DateTime.MaxValue;
    private DateTime dtTo = DateTime.MinValue;

    /// <summary>
    /// Konstruktor
    /// </summary>
    public ChartPage()
    {
        InitializeComponent();
        BindingContext = this;

        TextChartTitle = $"Prázdný graf průběhu teploty";
        flag_CheckChange = false;
        dtFrom = DateTime.MaxValue;
        dtTo = DateTime.MinValue;
        // The flag is already true here, so the picker handlers react to the assignments in
        // RefreshChartDefault; that method hides the refresh button again at its end.
        flag_CheckChange = true;
        RefreshChartDefault();
    }

    /// <summary>
    /// Nadpis grafu
    /// </summary>
    private string _textChartTitle;
    public string TextChartTitle
    {
        get => _textChartTitle;
        set
        {
            _textChartTitle = value;
            OnPropertyChanged(nameof(TextChartTitle));
        }
    }

    /// <summary>
    /// Aktualizace nadpisu stránky v průběhu načítání dat
    /// </summary>
    /// <param name="idx">Index aktuálního záznamu</param>
    /// <param name="total">Celkový počet záznamů</param>
    /// <returns></returns>
    private async Task UpdateHeader(long idx, long total)
    {
        TextChartTitle = $"Zpracován {idx}. z {total} záznamů.";
        OnPropertyChanged(nameof(TextChartTitle));
        await Task.Delay(10);
    }

    /// <summary>
    /// Získání všech záznamů pro zobrazení grafu. Může trvat dlouho.
    /// </summary>
    private async void RefreshAllChartData()
    {
        // The count stays 0 when no header line is found, and the final title then reports zero
        // values.
        Int64 _sqlQueryRecordsCount = 0;

        try
        {
            flag_CheckChange = false;
            DetailChartItems.Clear();
            TextChartTitle = $"Získávání informací z datového serveru ...";

            if (await SqlStatements.AsyncGetAllHistoryRecord(GlobalVariables.confSerialNumber))
            {
                StringReader sr = new StringReader(SQL_Interface.LastResponse());
                string strLine;

                while ((strLine = sr.ReadLine()) != null)
                {
                    // The text starting six characters after "count" is split on colons, and its
                    // first piece is read as the record count; a non-numeric piece throws and ends
                    // in the catch alert.
                    if (strLine.StartsWith("Selected record(s):Fields count"))
                    {
                        strLine = strLine.Substring(strLine.IndexOf("count") + 6);
                        string[] arr = strLine.Split(':');
                        _sqlQueryRecordsCount = Convert.ToInt32(arr[0]);
                        TextChartTitle = $"V grafu bude zobrazeno {_sqlQueryRecordsCount} hodnot";
                        OnPropertyChanged(nameof(TextChartTitle));
                        // The short delay yields to the UI so the new title can appear before the
                        // parsing goes on.
                        await Task.Delay(10);
                    }
                    if (strLine.StartsWith("RECORD"))
                    {
                        strLine = strLine.Substring(strLine.IndexOf(":") + 1);
                        // Only lines with at least six semicolon-separated fields after the first
                        // colon become items.
                        string[] arr = strLine.Split(';');

                        if (arr.GetUpperBound(0) > 4)
                        {
                            // The timestamp is parsed with the current culture, while the numbers
                            // below use en-US, so they need a decimal point.
                            DateTime dt = Convert.ToDateTime(arr[0]);

                            // The earliest and latest timestamps are kept in the fields and later
                            // copied into the pickers, so the pickers show the span of the loaded
                            // history.
                            if (dt < dtFrom)
                            {
                                dtFrom = dt;
                            }
                            if (dt > dtTo)
                            {
                                dtTo = dt;
                            }

                            DetailChartItems.Add(new DetailChartItem()
                            {
                                DateTime = dt,
                                TempSet = Convert.ToSingle(arr[1], new CultureInfo("en-US")),
                                TempIn = Convert.ToSingle(arr[2], new CultureInfo("en-US")),
                                TempOut = Convert.ToSingle(arr[3], new CultureInfo("en-US")),
                                HeatIsOn = (arr[4].Trim() == "1"),
                                TempSetHigh = Convert.ToSingle(arr[5], new CultureInfo("en-US")),
                                CoolIsOn = (arr[6].Trim() == "1"),
                                DoorOpened = (arr[7].Trim() == "1")
                            });
                        }
                    }
                }
            }
            DateFrom.Date = dtFrom;
            DateTo.Date = dtTo;
            // The times keep only the hour and minute; seconds are dropped.
            TimeFrom.Time = new TimeSpan(dtFrom.Hour, dtFrom.Minute, 0);
            TimeTo.Time = new TimeSpan(dtTo.Hour, dtTo.Minute, 0);

            OnPropertyChanged(nameof(DetailChartItems));

            TextChartTitle = $"V grafu je zobrazeno {_sqlQueryRecordsCount} hodnot.";
            flag_CheckChange = true;
        }
        catch (Exception ex)
        {
            // The flag is restored before the alert so the pickers react to user edits again even
            // after a failure.
            flag_CheckChange = true;
            await CommonFunc.ShowAlert("CHYBA v RefreshAllChartData", ex.Message, "OK");
        }
    }
    private void RefreshChartDefault()
    {
        // With confDetailChartDays of 7, the range runs from seven days ago at the current hour
        // and minute up to now.
        DateFrom.Date = DateTime.Now.AddDays(-GlobalVariables.confDetailChartDays);
        TimeFrom.Time = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);
        DateTo.Date = DateTime.Now;
        TimeTo.Time = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);

        RefreshMainPageChart(DateTime.Now.AddDays(-GlobalVariables.confDetailChartDays), DateTime.Now);
        // The load runs as async void and is not awaited, so the button is hidden as soon as the
        // load reaches its first await.
        buttRefreshChart.IsVisible = false;
    }
    private void RefreshChartData()
    {
        // Each picker date is combined with its time: a date at midnight plus 14:30 gives 14:30 on
        // that day.
        RefreshMainPageChart(DateFrom.Date.Add(TimeFrom.Time), DateTo.Date.Add(TimeTo.Time));
        buttRefreshChart.IsVisible = false;
    }
    /// <summary>
    /// The parameters hide the fields of the same names, so this method leaves the fields dtFrom
    /// and dtTo unchanged.
    /// </summary>
    private async void RefreshMainPageChart(DateTime dtFrom, DateTime dtTo)
    {
        try
        {
            Int64 _sqlQueryRecordsCount = 0;
            flag_CheckChange = false;

            DetailChartItems.Clear();

            if (await SqlStatements.AsyncGetHistoryRecord(dtFrom, dtTo, GlobalVariables.confSerialNumber))
            {
                StringReader? sr = new StringReader(SQL_Interface.LastResponse());
                if (sr is not null)
                {
                    string? strLine;

                    while ((strLine = sr.ReadLine()) is not null)
                    {
                        if (strLine.StartsWith("Selected record(s):Fields count"))
                        {
                            strLine = strLine.Substring(strLine.IndexOf("count") + 6);
                            string[] arr = strLine.Split(':');
                            _sqlQueryRecordsCount = Convert.ToInt32(arr[0]);
                            TextChartTitle = $"V grafu bude zobrazeno {_sqlQueryRecordsCount} hodnot ... Aktualizuji";
                        }

                        if (strLine.StartsWith("RECORD"))
                        {
                            strLine = strLine.Substring(strLine.IndexOf(":") + 1);
                            string[] arr = strLine.Split(';');

                            if (arr.GetUpperBound(0) > 4)
                            {
                                DateTime dateTim = Convert.ToDateTime(arr[0]);

                                DetailChartItems.Add(new DetailChartItem()
                                {
                                    DateTime = dateTim,
                                    TempSet = Convert.ToSingle(arr[1], new CultureInfo("en-US")),
                                    TempIn = Convert.ToSingle(arr[2], new CultureInfo("en-US")),
                                    TempOut = Convert.ToSingle(arr[3], new CultureInfo("en-US")),
                                    HeatIsOn = (arr[4].Trim() == "1"),
                                    TempSetHigh = Convert.ToSingle(arr[5], new CultureInfo("en-US")),
                                    CoolIsOn = (arr[6].Trim() == "1"),
                                    DoorOpened = (arr[7].Trim() == "1")
                                });
                            }
                        }
                    }
                }
            }
            TextChartTitle = $"V grafu je zobrazeno {_sqlQueryRecordsCount} hodnot.";
            OnPropertyChanged(nameof(DetailChartItems));
            // The pause comes before the flag is set again, so change events that arrive during it
            // are still ignored.
            await Task.Delay(100);
            flag_CheckChange = true;
        }
        catch (Exception ex)
        {
            flag_CheckChange = true;
            await CommonFunc.ShowAlert("CHYBA v RefreshChartData", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Button Refresh
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttRefreshChart_Pressed(object? sender, EventArgs e)
    {
        // The checked option loads the whole history; otherwise only the range chosen in the
        // pickers is loaded.
        if (CheckForAllData.IsChecked == true)
        {
            RefreshAllChartData();
        }
        else
        {
            RefreshChartData();
        }
        buttRefreshChart.IsVisible = false;
    }

    /// <summary>
    /// Změna datumu u DatePickeru
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Date_DateSelected(object sender, DateChangedEventArgs e)
    {
        if (flag_CheckChange == true)
        {
            Console.WriteLine($"oldDate {e.OldDate} newDate {e.NewDate}");
            buttRefreshChart.IsVisible = true;
            // Any picker change by the user clears the all-data option, so the next refresh uses
            // the chosen range.
            CheckForAllData.IsChecked = false;
        }
    }

    /// <summary>
    /// Změna času u TimePickeru
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DateTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // PropertyChanged fires for every property of the picker, so only changes of Time count.
        if (flag_CheckChange == true && e.PropertyName == "Time")
        {
            Console.WriteLine($"oldTime {e.ToString()}");
            buttRefreshChart.IsVisible = true;
            CheckForAllData.IsChecked = false;
        }
    }
    /// <summary>
    /// Nastavení počtu decimálních míst na přesnost teploty u TrackBalu pod kurzorem grafu
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="arg"></param>
    private void wttChart_TrackballCreated(object? sender, TrackballEventArgs arg)
    {
        // Labels are cut to this many digits after the decimal comma. For "21.3456" the point
        // becomes a comma, the comma is at index 2, so the length is 5, which is below 7, and the
        // label becomes "21,34".
        var accuracy = 2;
        for (int i = 0; i < arg.TrackballPointsInfo.Count; i++)
        {
            var label = arg.TrackballPointsInfo[i].Label;
            label = label.Replace('.', ',');
            var labelLength = label.IndexOf(',') + accuracy + 1;

            // A label without a comma, or one already short enough, is left as it is.
            if (label.Contains(',') && labelLength < label.Length)
            {
                arg.TrackballPointsInfo[i].Label = label.Substring(0, labelLength);
            }
        }
    }
    /// <summary>
    /// Změna stavu checkboxu s volbou načtení dat z celé historie IoT
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CheckForAllData_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Only checking shows the refresh button; unchecking leaves the button as it was.
        if (CheckForAllData.IsChecked == true)
        {
            buttRefreshChart.IsVisible = true;
        }
    }
}
