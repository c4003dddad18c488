/*
 * Describes a server address being edited: Preview builds the URL from scheme, name, port and
 * path, and IsValid requires a non-empty name.
 */
namespace ScrumBoard.ViewModel
{
    class ServerSettings : ViewModelBase
    {
        private bool _isSecured;

        public ServerSettings()
        {
            Path = "tfs";
            Port = 8080;
            _isSecured = false;
        }

        /// <summary>
        /// Name, Path and Port raise no notifications, so Preview and IsValid refresh only through
        /// this call or a change to IsSecured.
        /// </summary>
        public void UpdateValidationState()
        {
            NotifyPropertyChanged("Preview");
            NotifyPropertyChanged("IsValid");
        }

        public string Name
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public int Port
        {
            get;
            set;
        }

        public bool IsSecured
        {
            get { return _isSecured; }
            set { _isSecured = value; UpdateValidationState(); }
        }

        public string Preview
        {
            get
            {
                if (IsValid)
                    return string.Format("{0}://{1}:{2}/{3}", IsSecured ? "https" : "http", Name, Port, Path);
                return "Server name cannot be empty.";
            }
        }

        public bool IsValid
        {
            get
            {
                return Name != null && Name != "";
            }
        }
    }
}
