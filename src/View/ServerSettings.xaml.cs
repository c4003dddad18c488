/*
 * Dialog for server connection settings. It creates a settings view model and sets it as the data
 * context, then copies each text box edit into it and re-runs its validation. The caller reads
 * URL, the settings preview, after the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using ScrumBoard.ViewModel;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for ServerSettings.xaml
    /// </summary>
    public partial class ServerSettings : Window
    {
        private ScrumBoard.ViewModel.ServerSettings Settings { get; set; }

        public string URL
        {
            get { return Settings.Preview; }
        }

        public ServerSettings()
        {
            Settings = new ScrumBoard.ViewModel.ServerSettings();
            // Settings is made the binding source before the markup is built.
            this.DataContext = Settings;
            this.InitializeComponent();
        }

        private void NameTextChanged(object sender, TextChangedEventArgs e)
        {
            Settings.Name = (sender as TextBox).Text;
            Settings.UpdateValidationState();
        }

        private void PathTextChanged(object sender, TextChangedEventArgs e)
        {
            Settings.Path = (sender as TextBox).Text;
            Settings.UpdateValidationState();
        }

        private void PortTextChanged(object sender, TextChangedEventArgs e)
        {
            int port;
            // Text that is not a whole number, such as "80a" or an empty box, is ignored. Port
            // keeps its last value and validation is not re-run.
            if(int.TryParse((sender as TextBox).Text, out port))
            {
                Settings.Port = port;
                Settings.UpdateValidationState();
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
