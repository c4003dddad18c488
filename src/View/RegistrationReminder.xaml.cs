using System.IO;
using System.Windows;
using System.Windows.Navigation;
using ScrumBoard.ViewModel;
using System.Diagnostics;
using System;
using System.Timers;
using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for RegistrationReminder.xaml
    /// </summary>
    public partial class RegistrationReminder : Window
    {
        /// <summary>
        /// Timer for enabling close button
        /// </summary>
        private System.Timers.Timer _closeTimer;

        /// <summary>
        /// The close button starts disabled and is enabled by the timer after 5 seconds. Until then
        /// OnClosing cancels every close request.
        /// </summary>
        public RegistrationReminder()
        {
            InitializeComponent();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler must
            // marshal UI access to the dispatcher.
            _closeTimer = new System.Timers.Timer(5000);
            // Hook up the Elapsed event for the timer.
            _closeTimer.Elapsed += new ElapsedEventHandler(this.OnTimerEvent);
            _closeTimer.Start();
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // The relative path is resolved against the current working directory, not necessarily
            // the application folder.
            if (File.Exists("License.txt"))
            {
                licenseTextBox.Text = File.ReadAllText("License.txt");
            }
            else
            {
                licenseTextBox.Text = "Application cannot locate the license file.";
            }
        }

        /// <summary>
        /// Handles the Click event of the RegisterButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void RegisterButtonClick(object sender, RoutedEventArgs e)
        {
            // The window closes only after a successful registration. A wrong key leaves it open.
            if (ScrumBoard.ViewModel.LicenseManager.Register(this.serialNumber.Text))
            {
                MessageBox.Show("Thank you for purchasing Scrum Board for Team Project!\nPlease write down your license key for later use.", "Registration is Successfull!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
            }
            else
            {
                MessageBox.Show("Wrong license key!", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles the RequestNavigate event of the home page hyperlink.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.RequestNavigateEventArgs"/> instance containing the event data.</param>
        private void HomePageRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute is needed so the URI opens in the default browser instead of being
            // treated as an executable.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Applies to every close path, including the Close call after registration.
            e.Cancel = !this.closeButton.IsEnabled;
        }

        private void RunInUIThread(Action action)
        {
            // Blocks the calling thread, polling every 200 ms until the UI thread has run the
            // action.
            var dispatcherOper = this.Dispatcher.BeginInvoke(action, null);

            while (dispatcherOper.Status != DispatcherOperationStatus.Completed)
	        {
                dispatcherOper.Wait(TimeSpan.FromMilliseconds(200));
	        }
        }

        private void OnTimerEvent(Object source, ElapsedEventArgs e)
        {
            RunInUIThread(() => { this.closeButton.IsEnabled = true; });
            // Stopped after the first tick. Enabling the button again is harmless if a second tick
            // slips in.
            _closeTimer.Stop();
        }
    }
}
