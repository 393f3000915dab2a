using System.IO;
using System.Linq;
using spaceNameMain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalnoLio.Tests
{
    public class StartTests
    {
        [Fact]
        public void VersionGateAsksTheServerAndOpensTheBrowserWhenVersionsAreEqual()
        {
            Harness.NewWorkingFolder();
            using (TestServer server = TestServer.Versions(Harness.Version))
            using (Form1 form = Harness.StartForm(server))
            {
                Assert.Matches(@"^/ZalnoLio/version\.json\?\d+$", server.Requests.Single());
                Assert.Contains(ClassMain.browser, form.Controls.Cast<object>());
            }
        }

        [Fact]
        public void MainWindowShowsTheCasinoPageWithItsLanguage()
        {
            string folder = Harness.NewWorkingFolder();
            Properties.Settings.Default.mainURL = "elsewhere.example";
            using (TestServer server = TestServer.Versions(Harness.Version))
            {
                using (Form1 form = Harness.StartForm(server))
                {
                    Assert.Equal("ZalnoLio", form.Text);
                    Assert.Equal(new System.Drawing.Size(1000, 800), form.MinimumSize);
                    Assert.Equal("https://app.appdomain.example/app/reg/ZalnoLio/?dwapp=true", ClassMain.browser.Text);
                }
                File.WriteAllText(Path.Combine(folder, "Lang.txt"), "de");
                using (Form1 form = Harness.StartForm(server))
                    Assert.Equal("https://app.appdomain.example/app/reg/ZalnoLio/?m_Lang=de&dwapp=true", ClassMain.browser.Text);
            }
        }
    }
}
