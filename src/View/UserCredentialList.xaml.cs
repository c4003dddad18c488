/*
 * Window listing the user credentials held by a ConnectToProject view model, which is also its
 * data context. Add and Remove change that list.
 */
using System.Windows;
using ScrumBoard.ViewModel;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for UserCredentialList.xaml
    /// </summary>
    public partial class UserCredentialList : Window
    {
        private ScrumBoard.ViewModel.ConnectToProject _connect;

        internal UserCredentialList(ScrumBoard.ViewModel.ConnectToProject connect)
        {
            _connect = connect;
            this.DataContext = connect;
            this.InitializeComponent();
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            UserCredential ucw = new UserCredential();
            // Only a credential dialog closed with OK adds an entry; cancelling adds nothing.
            if (ucw.ShowDialog() == true)
            {
                _connect.AddUser(ucw.Credential);
            }

        }

        private void OnRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            // With no selection, null is passed to RemoveUser.
            _connect.RemoveUser(listBox.SelectedItem as ScrumBoard.ViewModel.UserCredential);
        }
    }
}
