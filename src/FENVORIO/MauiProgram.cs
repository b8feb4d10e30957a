/*
 * Builds the MAUI app by registering the App class, the Syncfusion core handlers and two OpenSans
 * fonts under short aliases.
 */
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Core.Hosting;

namespace FENVORIO
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureSyncfusionCore()
                .ConfigureFonts(fonts =>
                {
                    // The second argument is the alias that XAML uses as the font family name
                    // instead of the file name.
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            return builder.Build();
        }
    }
}
