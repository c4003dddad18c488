/*
 * Runs UpdateChecker.CheckForUpdate against an HttpListener on a loopback port. Check points
 * Configuration.VersionUri at that port, serves one reply on a background task, and restores the
 * setting afterwards. A newer version is expected to come back as its version and description,
 * while the current version, unparsable text or no listener at all give null. The last test checks
 * that UpdateManager's do-not-check flag survives Configuration.Save into a new InternalConfig.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ScrumBoard.Model;
using ScrumBoard.ViewModel;
using Xunit;

namespace ScrumBoard.Tests
{
    /// <summary>
    /// The update check against a version file served on this machine.
    /// </summary>
    public class UpdateTests
    {
        private static int FreePort()
        {
            // Binding to port 0 makes the system choose a free port; it is read and released so
            // the HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Runs the check with the setting pointing at 127.0.0.1, serving the reply when there is one.
        /// </summary>
        private static string[] Check(string reply)
        {
            // A port is chosen even when there is no reply, so the address then points at a port
            // with nothing listening, which is the no-server case.
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            string saved = Configuration.Instance.VersionUri;
            Configuration.Instance.VersionUri = prefix + "version.xml";
            using (var listener = new HttpListener())
            {
                Task serve = Task.CompletedTask;
                if (reply != null)
                {
                    listener.Prefixes.Add(prefix);
                    listener.Start();
                    // Serves exactly one request: GetContext blocks until the checker's request
                    // arrives.
                    serve = Task.Run(() =>
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(reply);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    });
                }
                try
                {
                    return UpdateChecker.CheckForUpdate();
                }
                finally
                {
                    Configuration.Instance.VersionUri = saved;
                    // The wait is bounded so a reply that was never requested cannot hang the
                    // test; with no reply, serve is already complete.
                    serve.Wait(TimeSpan.FromSeconds(5));
                }
            }
        }

        [Fact]
        public void NewerVersionIsOffered()
        {
            // The version is high enough that the checker is expected to offer it along with its
            // description.
            string[] update = Check("<VersionInfo Version=\"99.0.1\"><Description>Faster board</Description></VersionInfo>");
            Assert.Equal(new[] { "99.0.1", "Faster board" }, update);
            // The built-in address is fetched over HTTPS.
            Assert.Equal(Uri.UriSchemeHttps, new Uri(UpdateChecker.DefaultVersionUri).Scheme);
        }

        public static TheoryData<string> NoUpdateReplies
        {
            // Null stands for no listener, not for an empty reply.
            get { return new TheoryData<string> { "<VersionInfo Version=\"" + UpdateChecker.CurrentVersion + "\"/>", "not xml <", null }; }
        }

        [Theory]
        [MemberData(nameof(NoUpdateReplies))]
        public void CurrentVersionBadReplyAndNoServerGiveNothing(string reply)
        {
            Assert.Null(Check(reply));
        }

        [Fact]
        public void DoNotCheckForUpdatesIsKept()
        {
            // Setting IsDoNotCheck is expected to turn CheckUpdate off; a new InternalConfig
            // created after Save is expected to read false back.
            var updates = new UpdateManager();
            try
            {
                updates.IsDoNotCheck = true;
                Assert.False(Configuration.Instance.CheckUpdate);
                Configuration.Instance.Save();
                Assert.False(new InternalConfig().CheckUpdate);
                // Only a registered copy enables the home page link.
                Assert.False(updates.IsEnabled);
            }
            finally
            {
                // Configuration is shared by every test, so the flag is reset even when an
                // assertion fails.
                updates.IsDoNotCheck = false;
            }
        }
    }
}
