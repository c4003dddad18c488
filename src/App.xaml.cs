/*
 * Starts the WPF application: it checks that the TeamFoundation assemblies this program references
 * can be loaded, shows a registration reminder when unregistered, and then requires a project
 * connection before the main window opens. Shutdown is held off until the connect dialog succeeds.
 * If that dialog is cancelled, the application exits without ever loading the main window.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using ScrumBoard.ViewModel;
using ScrumBoard.View;

namespace ScrumBoard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Tries to load each referenced assembly whose name contains "TeamFoundation". It returns
        /// false at the first load failure, and true when every such assembly loads or none is
        /// referenced.
        /// </summary>
        private bool CheckTeamExplorer()
        {
            bool found = true;
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            AssemblyName[] assemblies = thisAssembly.GetReferencedAssemblies();
            foreach (AssemblyName assemblyName in assemblies)
            {
                if (assemblyName.Name.Contains("TeamFoundation"))
                {
                    try
                    {
                        Assembly.Load(assemblyName);
                    }
                    catch (Exception)
                    {
                        found = false;
                        break;
                    }
                }
            }
            return found;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The reminder and connect dialogs are the first windows shown, so under the default
            // shutdown mode closing them could end the application before the main window exists.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            if (!CheckTeamExplorer())
            {
                MessageBox.Show("Microsoft Team Explorer is not installed!\nOnly demo projects will be available.", "Prerequisite is missed!", MessageBoxButton.OK, MessageBoxImage.Error);
                // Turns off TFS for the rest of the session, so only demo projects can be opened.
                ScrumBoard.ViewModel.LicenseManager.IsTfsEnabled = false;
            }

            if (!ScrumBoard.ViewModel.LicenseManager.IsRegistered)
            {
                RegistrationReminder rr = new RegistrationReminder();
                rr.ShowDialog();
            }
            
            ScrumBoard.View.ConnectToProject dlg = new ScrumBoard.View.ConnectToProject();
            // ShowDialog returns false when the dialog is cancelled or closed without a result.
            if (dlg.ShowDialog() == false)
            {
                Shutdown();
                return;
            }

            // Shutdown now follows the main window, which WPF loads from StartupUri after
            // OnStartup returns.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            StartupUri = new Uri("View/MainWindow.xaml", UriKind.Relative);
        }
    }
}
