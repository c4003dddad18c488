/*
 * Dialog that fills a credential view model bound as its data context. The caller reads Credential
 * after ShowDialog returns true.
 */
using System.Windows;
using ScrumBoard.ViewModel;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for UserCredential.xaml
    /// </summary>
    public partial class UserCredential : Window
    {
        internal ScrumBoard.ViewModel.UserCredential Credential { get; private set; }

        public UserCredential()
        {
            Credential = new ScrumBoard.ViewModel.UserCredential();
            this.DataContext = Credential;
            this.InitializeComponent();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // The password is read from the box directly, and only when OK is clicked.
            Credential.Password = passwordBox.Password;
            this.DialogResult = true;
        }
    }
}
