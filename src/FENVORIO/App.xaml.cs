/*
 * Registers the Syncfusion license before loading the XAML, then opens FirstPage as the root of a
 * navigation stack.
 */
namespace FENVORIO
{
    public partial class App : Microsoft.Maui.Controls.Application
    {
        public App()
        {
            // ✅ Use your actual license key here
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            // Wrapping FirstPage in a NavigationPage lets later pages be pushed onto it and popped
            // back.
            MainPage = new NavigationPage(new FirstPage());
        }
    }
}
