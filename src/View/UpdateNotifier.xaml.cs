/*
 * Shows an update dialog, owned by the application's main window, whose bindings read from the
 * given UpdateManager. The data context is set before InitializeComponent so the bindings resolve
 * as soon as the window loads. Clicking a link opens its address through the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ScrumBoard.ViewModel;
using ScrumBoard.Model;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for UpdateNotifier.xaml
    /// </summary>
    partial class UpdateNotifier : Window
    {
        internal UpdateNotifier(UpdateManager updateManager)
        {
            this.DataContext = updateManager;
            InitializeComponent();

            Owner = Application.Current.MainWindow;
        }

        private void HomePageRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the operating system open the URI with its default handler
            // instead of trying to run it as a program.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
    }
}
