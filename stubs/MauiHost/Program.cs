// Stand-in for the Android host (Platforms/Android/MainApplication): it does what Android does with
// MainApplication and no more. On the app's main thread it builds the MAUI app, creates the App through
// it and shows App.MainPage (FirstPage appears); then it runs until stopped (Ctrl+C). Alerts that ask
// a question read the answer from standard input.
using FENVORIO;
using Microsoft.Maui.ApplicationModel;

MainThread.InvokeOnMainThreadAsync(() =>
{
    var app = MauiProgram.CreateMauiApp().CreateApplication();
    app.MainPage.SendAppearing();
}).Wait();
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
