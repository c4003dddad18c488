/*
 * Adapts a NetworkCredential for binding: name and domain are read and written straight through to
 * it, the password can only be set, and ToString shows the user name in lists.
 */
using System.Net;

namespace ScrumBoard.ViewModel
{
    class UserCredential
    {
        public NetworkCredential Credential { get; private set; }

        public UserCredential()
        {
            Credential = new NetworkCredential();
        }

        public UserCredential(NetworkCredential credential)
        {
            Credential = credential;
        }

        public string Name { get { return Credential.UserName; } set { Credential.UserName = value; } }
        public string Domain { get { return Credential.Domain; } set { Credential.Domain = value; } }
        public string Password { set { Credential.Password = value; } }
        public override string ToString() { return Name; }
    }
}
