// Stand-in for .NET MAUI's Microsoft.Maui.Controls (stubs/Maui): only the members that FENVORIO, its XAML
// (see XamlGenerator), the stand-in host and the tests call, with no layout or drawing. Each control keeps its value and raises its event when the
// value really changes; the XAML's bindings are set from the page's properties; pages raise Appearing/Disappearing as a NavigationPage shows and hides them.
// DisplayAlert writes the alert to standard output; the two-button form reads the answer as one line
// from standard input, or is handed it by a host that reads standard input itself. A page's
// OnPropertyChanged writes the property's new value to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Microsoft.Maui.Controls
{
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        object _bindingContext;
        readonly List<(string Path, Action<object> Set)> _bindings = new List<(string, Action<object>)>();

        /// <summary>Setting it sets each binding from its property, and again each time it raises PropertyChanged for it.</summary>
        public object BindingContext
        {
            get => _bindingContext;
            set
            {
                if (_bindingContext is INotifyPropertyChanged old) old.PropertyChanged -= BindingContextChanged;
                _bindingContext = value;
                if (value is INotifyPropertyChanged source) source.PropertyChanged += BindingContextChanged;
                foreach (var binding in _bindings) Apply(binding);
            }
        }

        /// <summary>Binds an element's property (set) to the binding context's property path, as the XAML's {Binding path} does.</summary>
        public void Bind(string path, Action<object> set)
        {
            _bindings.Add((path, set));
            if (_bindingContext != null) Apply((path, set));
        }

        void BindingContextChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var binding in _bindings.Where(b => b.Path == e.PropertyName)) Apply(binding);
        }

        void Apply((string Path, Action<object> Set) binding)
        {
            var property = _bindingContext?.GetType().GetProperty(binding.Path);
            if (property != null) binding.Set(property.GetValue(_bindingContext));
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class Element : BindableObject
    {
        /// <summary>The element's x:Name, as MAUI's XAML sets it.</summary>
        public string StyleId { get; set; }
        public Element Parent { get; set; }
    }

    public class VisualElement : Element
    {
        bool _isEnabled = true;

        public bool IsVisible { get; set; } = true;
        /// <summary>False where its own IsEnabled or an enclosing element's is false, as MAUI passes it down.</summary>
        public bool IsEnabled
        {
            get => _isEnabled && (Parent as VisualElement)?.IsEnabled != false;
            set => _isEnabled = value;
        }
        public event EventHandler Loaded;

        internal void SendLoaded() => Loaded?.Invoke(this, EventArgs.Empty);
    }

    public class View : VisualElement { }

    public class StackLayout : View { }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page> PopAsync();
    }

    public class Page : VisualElement
    {
        bool _loaded;

        public string Title { get; set; }
        public INavigation Navigation { get; internal set; }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();
        /// <summary>Every element that the page's XAML creates (those with an x:Name or an event handler).</summary>
        public IList<Element> Elements { get; } = new List<Element>();
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public T FindByName<T>(string name) where T : Element => Elements.OfType<T>().FirstOrDefault(e => e.StyleId == name);

        /// <summary>Shows the page: its elements are loaded the first time, then Appearing is raised.</summary>
        public virtual void SendAppearing()
        {
            if (!_loaded)
            {
                _loaded = true;
                foreach (var element in Elements.OfType<VisualElement>()) element.SendLoaded();
            }
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SendDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);

        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine($"[ALERT] {title}: {message} [{cancel}]");
            // This returns a finished task at once, unlike MAUI, whose task completes only when
            // the user dismisses the alert.
            return Task.CompletedTask;
        }

        static TaskCompletionSource<string> _question;

        /// <summary>Set by a host that reads standard input itself (stubs/MauiHost): it hands a waiting question its line through Answer.</summary>
        public static bool HostReadsInput { get; set; }

        /// <summary>Gives the waiting question its answer; false when no question waits.</summary>
        public static bool Answer(string line)
        {
            var question = System.Threading.Interlocked.Exchange(ref _question, null);
            question?.SetResult(line);
            return question != null;
        }

        /// <summary>The user's answer is one line of standard input, read without holding up the main thread.</summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            bool hosted = HostReadsInput;
            var question = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (hosted) _question = question;
            Console.WriteLine($"[ALERT] {title}: {message} [{accept}/{cancel}]");
            return Task.Run(async () =>
            {
                var answer = hosted ? await question.Task : Console.In.ReadLine();
                bool accepted = answer != null && string.Equals(answer.Trim(), accept, StringComparison.OrdinalIgnoreCase);
                Console.WriteLine($"[ALERT] answer: {(accepted ? accept : cancel)}");
                return accepted;
            });
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            object value;
            try { value = GetType().GetProperty(propertyName)?.GetValue(this); }
            catch (Exception e) { value = e.InnerException?.Message ?? e.Message; }
            if (value is ICollection collection) value = $"{collection.Count} items";
            Console.WriteLine($"{GetType().Name}.{propertyName} = {value}");
        }
    }

    public class ContentPage : Page { }

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> _stack = new List<Page>();

        public NavigationPage(Page root)
        {
            Navigation = this;
            Add(root);
        }

        public Page CurrentPage => _stack[_stack.Count - 1];

        void Add(Page page)
        {
            _stack.Add(page);
            page.Navigation = this;
        }

        public override void SendAppearing() => CurrentPage.SendAppearing();
        public override void SendDisappearing() => CurrentPage.SendDisappearing();

        public Task PushAsync(Page page)
        {
            CurrentPage.SendDisappearing();
            Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (_stack.Count < 2) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            page.SendDisappearing();
            _stack.Remove(page);
            CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }
    }

    public class Application : Element
    {
        public Application() => Current = this;

        public static Application Current { get; private set; }
        public Page MainPage { get; set; }
    }

    public class Label : View
    {
        public string Text { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public event EventHandler Pressed;
        public event EventHandler Clicked;

        /// <summary>A user's tap: Pressed, then Clicked; nothing when the button is hidden or disabled.</summary>
        public void Tap()
        {
            if (!IsVisible || !IsEnabled) return;
            Pressed?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Taps as a Button does; it shows an image instead of a text.</summary>
    public class ImageButton : Button
    {
        public string Source { get; set; }
    }

    public class ToolbarItem : Element
    {
        public string IconImageSource { get; set; }
        public event EventHandler Clicked;

        public void Tap() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class BoxView : View { }

    public class Editor : View
    {
        string _text;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                var old = _text;
                _text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }
    }

    public class DatePicker : View
    {
        DateTime _date = DateTime.Today;
        public event EventHandler<DateChangedEventArgs> DateSelected;

        /// <summary>The picked day; the time of day is dropped.</summary>
        public DateTime Date
        {
            get => _date;
            set
            {
                var old = _date;
                _date = value.Date;
                if (old != _date) DateSelected?.Invoke(this, new DateChangedEventArgs(old, _date));
            }
        }
    }

    public class TimePicker : View
    {
        TimeSpan _time;

        public TimeSpan Time
        {
            get => _time;
            set
            {
                if (_time == value) return;
                _time = value;
                OnPropertyChanged(nameof(Time));
            }
        }
    }

    public class CheckBox : View
    {
        bool _isChecked;
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
            }
        }
    }

    public class Switch : View
    {
        bool _isToggled;
        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get => _isToggled;
            set
            {
                if (_isToggled == value) return;
                _isToggled = value;
                Toggled?.Invoke(this, new ToggledEventArgs(value));
            }
        }
    }

    /// <summary>Value kept between Minimum and Maximum; ValueChanged when it really changes.</summary>
    public class RangeView : View
    {
        double _value, _minimum, _maximum = 1;

        /// <summary>A Stepper, as MAUI's, throws ArgumentException for a Minimum not below its Maximum (or a Maximum not above its Minimum).</summary>
        public double Minimum
        {
            get => _minimum;
            // Only a Stepper throws here. A Slider in this stub accepts a Minimum not below its
            // Maximum, unlike MAUI's Slider, which also throws ArgumentException.
            set => _minimum = this is Stepper && value >= _maximum ? throw new ArgumentException("Value was an invalid value for Minimum", nameof(value)) : value;
        }
        public double Maximum
        {
            get => _maximum;
            set => _maximum = this is Stepper && value <= _minimum ? throw new ArgumentException("Value was an invalid value for Maximum", nameof(value)) : value;
        }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public double Value
        {
            get => _value;
            set
            {
                var old = _value;
                // Changing Minimum or Maximum leaves Value as it is in this stub, unlike MAUI,
                // which pulls Value into the new range.
                _value = Math.Min(Math.Max(value, Minimum), Maximum);
                if (old != _value) ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, _value));
            }
        }
    }

    public class Slider : RangeView { }

    public class Stepper : RangeView
    {
        public Stepper() => Maximum = 100;
        public double Increment { get; set; } = 1;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    public class FocusEventArgs : EventArgs { }
}

namespace Microsoft.Maui.Controls.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }
}
