// Stand-in for MAUI's hosting, main thread and preferences (stubs/Maui): only the members that
// FENVORIO and the stand-in host call. Preferences are kept in a JSON file so that settings survive a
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
        internal readonly Dictionary<string, string> Fonts = new Dictionary<string, string>();

        public IFontCollection AddFont(string filename, string alias = null)
        {
            Fonts[alias ?? filename] = filename;
            return this;
        }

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
    public static class MainThread
    {
        /// <summary>The stand-in has no UI thread: the action runs at once, on the calling thread.</summary>
        public static void BeginInvokeOnMainThread(Action action) => action();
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
