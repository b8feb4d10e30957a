// Stand-in for MAUI's hosting, main thread and preferences (stubs/Maui): only the members that
// FENVORIO, the stand-in host and the tests call. Preferences are kept in a JSON file so that settings survive a
// restart as on the phone: $MAUI_PREFERENCES_FILE, else FENVORIO/preferences.json in the user's
// local application data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    public class MauiAppBuilder : IFontCollection
    {
        internal Func<Application> AppFactory;

        /// <summary>No fonts are drawn here: the font is only accepted.</summary>
        public IFontCollection AddFont(string filename, string alias = null) => this;

        public MauiApp Build() => new MauiApp(AppFactory);
    }

    public class MauiApp
    {
        readonly Func<Application> _appFactory;

        internal MauiApp(Func<Application> appFactory) => _appFactory = appFactory;

        public static MauiAppBuilder CreateBuilder() => new MauiAppBuilder();

        /// <summary>Creates the application that UseMauiApp registered, as the platform does at start.</summary>
        public Application CreateApplication() => _appFactory();
    }

    public static class FontsMauiAppBuilderExtensions
    {
        public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate)
        {
            configureDelegate?.Invoke(builder);
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Hosting;

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application, new()
        {
            builder.AppFactory = () => new TApp();
            return builder;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The app's UI thread: one thread that runs the queued actions in turn, with a SynchronizationContext
    /// so that an awaiting event handler goes on on it, as on the phone.
    /// </summary>
    public static class MainThread
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly Thread Thread = StartThread();

        static Thread StartThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                foreach (var action in Queue.GetConsumingEnumerable()) action();
            }) { IsBackground = true, Name = "MainThread" };
            thread.Start();
            return thread;
        }

        public static bool IsMainThread => Thread.CurrentThread == Thread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else Queue.Add(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => InvokeOnMainThreadAsync(() => d(state)).Wait();
        }
    }
}

namespace Microsoft.Maui.Storage
{
    public static class Preferences
    {
        static readonly object Lock = new object();

        static string FilePath => Environment.GetEnvironmentVariable("MAUI_PREFERENCES_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FENVORIO", "preferences.json");

        static Dictionary<string, JsonElement> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
            : new Dictionary<string, JsonElement>();

        public static T Get<T>(string key, T defaultValue)
        {
            lock (Lock)
            {
                if (!Load().TryGetValue(key, out var value)) return defaultValue;
                try { return value.Deserialize<T>(); }
                catch (JsonException) { return defaultValue; }
            }
        }

        public static void Set<T>(string key, T value)
        {
            lock (Lock)
            {
                var values = Load();
                values[key] = JsonSerializer.SerializeToElement(value);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }
}
