// Stand-in for Syncfusion's .NET MAUI charts, core hosting and licensing (stubs/Maui): only the members
// that FENVORIO calls, and no drawing. The licensing stand-in validates no key: it always refuses, and
// says so on the console as the real one warns, without stopping the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Syncfusion.Maui.Charts
{
    public class SfCartesianChart : View
    {
        public event EventHandler<TrackballEventArgs> TrackballCreated;

        /// <summary>A user's trackball over points whose labels are given: raises TrackballCreated and returns its points.</summary>
        public List<TrackballPointInfo> MoveTrackball(params string[] labels)
        {
            var args = new TrackballEventArgs { TrackballPointsInfo = labels.Select(l => new TrackballPointInfo { Label = l }).ToList() };
            TrackballCreated?.Invoke(this, args);
            return args.TrackballPointsInfo;
        }
    }

    public class ChartSeries : Element { }
    public class FastLineSeries : ChartSeries { }
    public class StepAreaSeries : ChartSeries { }

    public class TrackballEventArgs : EventArgs
    {
        public List<TrackballPointInfo> TrackballPointsInfo { get; internal set; }
    }

    public class TrackballPointInfo
    {
        public string Label { get; set; }
    }
}

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>No key is validated here: the licence stays unvalidated.</summary>
        public static void RegisterLicense(string licenseKey)
        {
            Console.WriteLine("Syncfusion license: the key was not validated (stand-in, no licence server). This application was built using a trial version or without a valid license.");
        }
    }
}
