/*
 * Code-behind for the connection dialog. It creates the connection view model, makes it the data
 * context and reacts to its events: while an operation runs it shows a wait cursor and blocks
 * mouse and keyboard input, then restores them. Choosing a server starts a connection. Checking a
 * project or changing the collection rechecks whether Connect is allowed. The Connect button
 * activates the chosen collection and closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScrumBoard.ViewModel;

namespace ScrumBoard.View
{
	public partial class ConnectToProject : Window
	{
		private ViewModel.ConnectToProject Connect
		{
            set;
            get;
		}

		public ConnectToProject()
		{
			Connect = new ViewModel.ConnectToProject();
            Connect.OperationStarted += OnConnectStarted;
            Connect.Connected += OnConnected;
            Connect.OperationStopped += OnConnectStopped;
			DataContext = Connect;
			InitializeComponent();
			userName.SelectedIndex = 0; // just select first user by default
		}

        private void OnUsersButtonClick(object sender, RoutedEventArgs e)
        {
            UserCredentialList list = new UserCredentialList(Connect);
            list.ShowDialog();
        }

        private void OnServersButtonClick(object sender, RoutedEventArgs e)
        {
            ServerList list = new ServerList(Connect.Servers);
            list.ShowDialog();
        }

        private void OnConnectStarted()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            IsHitTestVisible = false;
        }

        private void OnConnected(string msg)
        {
            // A null message means the connection succeeded; any other text is shown as the error.
            if (msg != null)
                MessageBox.Show(this, msg, "Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OnConnectStopped()
        {
            Mouse.OverrideCursor = null;
            IsHitTestVisible = true;
        }

        /// <summary>
        /// While IsHitTestVisible is false, keys are swallowed as well, so the keyboard can't
        /// disturb an operation in progress.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (!IsHitTestVisible)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OnServersSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo.SelectedItem == null)
                return;
            Connect.ConnectToServer(combo.SelectedValue.ToString());
        }

        private void ProjectCheckBoxClick(object sender, RoutedEventArgs e)
        {
            Connect.ValidateSettings(collectionList.SelectedItem as ProjectCollectionItem);
        }

        private void CollectionListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;
            Connect.ValidateSettings(list.SelectedItem as ProjectCollectionItem);
        }

        private void ConnectButtonClick(object sender, RoutedEventArgs e)
        {
            Connect.Connect(collectionList.SelectedItem as ProjectCollectionItem);
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }
	}
}
