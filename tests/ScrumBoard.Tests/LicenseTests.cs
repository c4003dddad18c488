using ScrumBoard.Model;
using ScrumBoard.ViewModel;
using Xunit;

namespace ScrumBoard.Tests
{
    public class LicenseTests
    {
        // license.dat holds no key hash, so every form of key is refused and nothing is stored.
        [Theory]
        [InlineData("ABCD-EFGH-IJKL-MNOP")]
        [InlineData("=AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=")]
        [InlineData("=not base64")]
        [InlineData("")]
        public void RegisterRefusesEveryKey(string key)
        {
            string before = Configuration.Instance.SerialNumber;

            Assert.False(LicenseManager.Register(key));
            Assert.Equal(before, Configuration.Instance.SerialNumber);
            Assert.False(LicenseManager.IsRegistered);
        }
    }
}
