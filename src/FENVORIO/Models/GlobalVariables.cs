using System;
using System.Collections.ObjectModel;
using Microsoft.Maui.Storage;

namespace FENVORIO.Models
{
    /// <summary>
    /// Represents global variables used throughout the application.
    /// </summary>
    public class GlobalVariables
    {
        // Configuration parameters
        private ObservableCollection<ChartItem> chartItems = new ObservableCollection<ChartItem>();



        /// <summary>
        /// Indicates whether the application is connected to a local module.
        /// </summary>
        public static bool connectedToLocalModule = false;

        /// <summary>
        /// Indicates whether the application needs to wait for a response.
        /// </summary>
        public static bool appNeedWaitFor = false;

        /// <summary>
        /// The IP address configuration.
        /// </summary>
        public static string confIP = String.Empty;

        /// <summary>
        /// The port configuration.
        /// </summary>
        public static string confPort = String.Empty;

        /// <summary>
        /// The serial number configuration.
        /// </summary>
        public static string confSerialNumber = "000";

        /// <summary>
        /// The refresh interval configuration.
        /// </summary>
        public static int confRefreshInterval = 60;

        /// <summary>
        /// The local refresh interval configuration.
        /// </summary>
        public static int confRefreshLocalInterval = 10;

        /// <summary>
        /// The count of main page chart values configuration.
        /// </summary>
        public static int confMainPageChartValueCount = 500;

        /// <summary>
        /// The number of days for detailed chart configuration.
        /// </summary>
        public static int confDetailChartDays = 3;

        // Variables for GUI control and relays monitoring

        /// <summary>
        /// Interval for UDP information.
        /// </summary>
        public static int appUdpInfoInterval;

        /// <summary>
        /// The IP address for UDP information.
        /// </summary>
        public static string appUdpInfoIP = String.Empty;

        /// <summary>
        /// The port for UDP information.
        /// </summary>
        public static string appUdpInfoPort = String.Empty;

        /// <summary>
        /// Indicates whether the internal LED is used.
        /// </summary>
        public static bool confUseInternalLED = false;

        /// <summary>
        /// The local serial number configuration.
        /// </summary>
        public static string confLocalSerialNumber = String.Empty;

        /// <summary>
        /// The minimum set temperature.
        /// </summary>
        public static float minSetTemperature = 4F;

        /// <summary>
        /// The maximum set temperature.
        /// </summary>
        public static float maxSetTemperature = 35F;

        /// <summary>
        /// The current date and time.
        /// </summary>
        public static DateTime currentDateTime;

        /// <summary>
        /// The current temperature 1.
        /// </summary>
        public static float currentTemp1;

        /// <summary>
        /// The current temperature 2.
        /// </summary>
        public static float currentTemp2;

        /// <summary>
        /// Indicates whether relay 1 is on.
        /// </summary>
        public static bool rele1IsOn = false;

        /// <summary>
        /// Indicates whether relay 2 is on.
        /// </summary>
        public static bool rele2IsOn = false;

        /// <summary>
        /// Indicates whether the door is open.
        /// </summary>
        public static bool doorIsOpen = false;

        /// <summary>
        /// The minimal temperature 1.
        /// </summary>
        public static float minimalT1 = 0;

        /// <summary>
        /// The maximal temperature 1.
        /// </summary>
        public static float maximalT1 = 30;

        /// <summary>
        /// The date and time of minimal temperature 1.
        /// </summary>
        public static DateTime minimalT1dt;

        /// <summary>
        /// The date and time of maximal temperature 1.
        /// </summary>
        public static DateTime maximalT1dt;

        /// <summary>
        /// The minimal temperature 2.
        /// </summary>
        public static float minimalT2 = 0;

        /// <summary>
        /// The maximal temperature 2.
        /// </summary>
        public static float maximalT2 = 30;

        /// <summary>
        /// The date and time of minimal temperature 2.
        /// </summary>
        public static DateTime minimalT2dt;

        /// <summary>
        /// The date and time of maximal temperature 2.
        /// </summary>
        public static DateTime maximalT2dt;

        /// <summary>
        /// The total runtime.
        /// </summary>
        public static int totalRunTime = 0;

        /// <summary>
        /// The runtime of relay 1.
        /// </summary>
        public static int rele1RunTime = 0;

        /// <summary>
        /// The runtime of relay 2.
        /// </summary>
        public static int rele2RunTime = 0;

        /// <summary>
        /// The minimum runtime 1 for the application.
        /// </summary>
        public static int appMinRunTime1;

        /// <summary>
        /// The minimum runtime 2 for the application.
        /// </summary>
        public static int appMinRunTime2;

        /// <summary>
        /// The minimum stop time 1 for the application.
        /// </summary>
        public static int appMinStopTime1;

        /// <summary>
        /// The minimum stop time 2 for the application.
        /// </summary>
        public static int appMinStopTime2;

        /// <summary>
        /// Retrieves configuration variables from preferences.
        /// </summary>
        public static void GetFromPreferences()
        {
            // Configuration variables
            confIP = Preferences.Get("ConfIp", "192.168.10.221");
            // Each key here must match its key in SetToPreferences. A missing key yields the
            // default, and these defaults equal the field initializers, so a fresh install behaves
            // as if nothing was loaded. The port is kept as a string.
            confPort = Preferences.Get("ConfPort", "6669");
            // The three interval and count values are stored as ints. Reading a key back must use
            // the same type it was written with.
            confRefreshInterval = Preferences.Get("ConfRefresh", 60);
            confRefreshLocalInterval = Preferences.Get("ConfRefreshLocal", 10);
            confSerialNumber = Preferences.Get("ConfSerialNumber", "000");
            confMainPageChartValueCount = Preferences.Get("ConfMainPageChartValueCount", 500);
            confDetailChartDays = Preferences.Get("ConfDetailChartDays", 3);
        }

        /// <summary>
        /// Sets configuration variables to preferences.
        /// </summary>
        public static void SetToPreferences()
        {
            // Configuration variables
            Preferences.Set("ConfIp", confIP);
            // Only these seven values are saved. The other statics, such as confUseInternalLED and
            // confLocalSerialNumber, are not saved and start from their initializers on every run.
            Preferences.Set("ConfPort", confPort);
            // Keep each key and value type paired with the matching Preferences.Get call, or the
            // next GetFromPreferences will fall back to its defaults.
            Preferences.Set("ConfRefresh", confRefreshInterval);
            Preferences.Set("ConfRefreshLocal", confRefreshLocalInterval);
            Preferences.Set("ConfSerialNumber", confSerialNumber);
            Preferences.Set("ConfMainPageChartValueCount", confMainPageChartValueCount);
            Preferences.Set("ConfDetailChartDays", confDetailChartDays);
        }
    }
}
