/*
 * Static license helpers over Configuration.Instance: a serial is stored only if
 * LicenseChecker.CheckKey accepts it, and the registration is checked again against the stored
 * serial on every read.
 */
using ScrumBoard.Model;

namespace ScrumBoard.ViewModel
{
	class LicenseManager
	{
        public static bool Register(string serialNumber)
        {
            string valideNumber = LicenseChecker.CheckKey(serialNumber);
            if (valideNumber != null)
            {
                // Stores the value CheckKey returned, not the raw input.
                Configuration.Instance.SerialNumber = valideNumber;
                Configuration.Instance.Save();
                return true;
            }
            return false;
        }

        public static bool IsRegistered { get { return LicenseChecker.CheckKey(Configuration.Instance.SerialNumber) != null; } }
        public static bool IsTfsEnabled { get { return Configuration.Instance.IsTfsEnabled; } set { Configuration.Instance.IsTfsEnabled = value; } }
        public static bool IsDemoMode { get { return Configuration.Instance.IsDemoMode; } }
    }
}
