// Stand-in for the Android host (Platforms/Android/MainApplication) and the phone's touchscreen and back
// button: it does what Android does with MainApplication and no more. On the app's main thread it builds the
// MAUI app, creates the App through it and shows App.MainPage (FirstPage appears). Then it reads standard
// input one line at a time and acts on the shown page on the main thread, as a touch does: an empty line
// lists the elements a user can act on, numbered; `N` taps element N or flips it; `N value` types the value
// into it (an editor's whole text, a date d.M.yyyy, a time H:mm, a slider's or stepper's value), unless it is
// hidden or disabled; `back` pops the shown page. While a question waits, the next line is its answer. It runs until stopped (Ctrl+C).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FENVORIO;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

Application app = null;
Page shown = null;
Page.HostReadsInput = true;
MainThread.InvokeOnMainThreadAsync(() =>
{
    app = MauiProgram.CreateMauiApp().CreateApplication();
    app.MainPage.SendAppearing();
    Act("");
}).Wait();
for (string line; (line = Console.ReadLine()) != null;)
{
    if (!Page.Answer(line)) MainThread.InvokeOnMainThreadAsync(() => Act(line.Trim())).Wait();
}
Page.HostReadsInput = false;
Page.Answer(null);
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);

// A NavigationPage shows its current page.
Page Shown(Page page) => page is NavigationPage navigation ? Shown(navigation.CurrentPage) : page;

List<Element> Actable(Page page) => page.Elements
    .Where(e => e is Button or ToolbarItem or Editor or CheckBox or Switch or DatePicker or TimePicker or RangeView).ToList();

void Act(string line)
{
    var page = Shown(app.MainPage);
    var elements = Actable(page);
    var words = line.Split(' ', 2);
    bool acted = line == "back" ? Back()
        : int.TryParse(words[0], out int n) && n >= 1 && n <= elements.Count && Use(elements[n - 1], words.Length > 1 ? words[1] : null);
    if (acted && Shown(app.MainPage) == shown) return;
    shown = Shown(app.MainPage);
    Console.WriteLine($"--- {shown.GetType().Name} ---");
    elements = Actable(shown);
    for (int i = 0; i < elements.Count; i++) Console.WriteLine($"{i + 1} {Describe(elements[i])}");
}

// The phone's back button pops the innermost navigation that has a page to pop.
bool Back()
{
    var navigations = new List<NavigationPage>();
    for (var page = app.MainPage; page is NavigationPage navigation; page = navigation.CurrentPage) navigations.Add(navigation);
    // When no navigation has a page left to pop, nothing happens, whereas Android's back button on
    // the root page leaves the app.
    for (int i = navigations.Count - 1; i >= 0; i--)
    {
        if (navigations[i].PopAsync().Result != null) break;
    }
    return true;
}

bool Use(Element element, string value)
{
    var invariant = CultureInfo.InvariantCulture;
    if (element is VisualElement { IsVisible: false } or VisualElement { IsEnabled: false }) return true;
    switch (element)
    {
        case Button button when value == null: button.Tap(); return true;
        case ToolbarItem item when value == null: item.Tap(); return true;
        case CheckBox checkBox when value == null: checkBox.IsChecked = !checkBox.IsChecked; return true;
        case Switch toggle when value == null: toggle.IsToggled = !toggle.IsToggled; return true;
        case Editor editor: editor.Text = value ?? ""; return true;
        case DatePicker picker when DateTime.TryParseExact(value, "d.M.yyyy", invariant, DateTimeStyles.None, out var date): picker.Date = date; return true;
        case TimePicker picker when DateTime.TryParseExact(value, "H:mm", invariant, DateTimeStyles.None, out var time): picker.Time = time.TimeOfDay; return true;
        case RangeView range when double.TryParse(value?.Replace(',', '.'), NumberStyles.Float, invariant, out var number): range.Value = number; return true;
    }
    return false;
}

string Describe(Element element)
{
    var name = element.StyleId ?? (element as ImageButton)?.Source ?? (element as Button)?.Text ?? (element as ToolbarItem)?.IconImageSource;
    object value = element switch
    {
        Editor editor => editor.Text,
        CheckBox checkBox => checkBox.IsChecked,
        Switch toggle => toggle.IsToggled,
        DatePicker picker => picker.Date.ToString("d.M.yyyy", CultureInfo.InvariantCulture),
        TimePicker picker => picker.Time.ToString(@"h\:mm"),
        RangeView range => range.Value,
        _ => null,
    };
    return $"{element.GetType().Name} {name}{(value == null ? "" : $" = {value}")}{(element is VisualElement { IsVisible: false } ? " (hidden)" : "")}{(element is VisualElement { IsEnabled: false } ? " (disabled)" : "")}";
}
