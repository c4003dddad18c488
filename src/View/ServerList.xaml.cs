using System.Windows;
using System.Windows.Controls;

using ScrumBoard.ViewModel;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for ServerList.xaml
    /// </summary>
    public partial class ServerList : Window
    {
        /// <summary>
        /// Create ServerList (window).
        /// </summary>
        internal ServerList(ScrumBoard.ViewModel.ServerList servers)
        {
            Servers = servers;
            // Set before InitializeComponent so bindings in the XAML find the server list as soon
            // as they are created.
            this.DataContext = Servers;

            InitializeComponent();
        }

        /// <summary>
        /// The associated ServerList.
        /// </summary>
        private ScrumBoard.ViewModel.ServerList Servers { get; set; }

        /// <summary>
        /// Occurs when the 'Add' button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            ServerSettings serverSettings = new ServerSettings();
            if (serverSettings.ShowDialog() == true)
            {
                Servers.AddServer(serverSettings.URL);
            }
        }

        /// <summary>
        /// Occurs when the 'Remove' button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                // The server is identified by the selected item's text.
                Servers.RemoveServer(listBox.SelectedItem.ToString());
            }
        }
    }
}
