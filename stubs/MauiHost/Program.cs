// Stand-in for the Android host (Platforms/Android/MainApplication): it does what Android does with
// MainApplication and no more. It builds the MAUI app, creates the App through it, shows App.MainPage
// (FirstPage appears) and runs until stopped (Ctrl+C). Alerts that ask a question read the answer
// from standard input.
using FENVORIO;

var app = MauiProgram.CreateMauiApp().CreateApplication();
app.MainPage.SendAppearing();
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
