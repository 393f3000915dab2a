/*
 * Tests the program's start from outside: the version check against a local server, the hand-off
 * to the updater, error and trace logging, the main window's title, size, address and saved
 * placement, removal of an old install, the custom skin, and UrlIsValid. Most tests run Form1
 * inside the test process through Harness.StartForm. Tests that need the program to exit, or to
 * run without rights, start ZalnoLio.exe under mono in its own folder through Harness.RunProgram.
 * The tests change the current folder, environment variables, settings and static fields, so the
 * assembly attribute below turns off parallel test runs.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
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
                // Single also shows that one start asks the server exactly once, for
                // /ZalnoLio/version.json with a numeric query.
                Assert.Matches(@"^/ZalnoLio/version\.json\?\d+$", server.Requests.Single());
                // With equal versions, the browser is added to the form's controls.
                Assert.Contains(ClassMain.browser, form.Controls.Cast<object>());
            }
        }

        [Fact]
        public void UpdateHandOffStartsTheLauncherAndExits()
        {
            string folder = Harness.NewWorkingFolder();
            // A version that differs from the program's own makes the program hand off to the
            // launcher and exit.
            using (TestServer server = TestServer.Versions("0.0.0.1"))
            using (Process program = Harness.RunProgram(folder, server.Url))
            {
                // Runs as a process because this path ends the program, which gets 30 seconds to
                // exit.
                Assert.True(program.WaitForExit(30000));
                // The launcher's log is polled because it may still be written after the program
                // has gone; the expected line is the launcher's arguments joined by spaces and
                // ended by a newline.
                Assert.True(Harness.WaitUntil(() => Harness.Read(folder, "NewVersionLauncher.log") == "update ZalnoLio version\n"));
            }
        }

        [Fact]
        public void UnreachableVersionServerIsLogged()
        {
            string folder = Harness.NewWorkingFolder();
            // FreePort gives a port nobody listens on, so the version request fails and the
            // program writes an Error line to ZalnoLio.txt.
            using (Process program = Harness.RunProgram(folder, "http://127.0.0.1:" + TestServer.FreePort()))
            {
                try
                {
                    Assert.True(Harness.WaitUntil(() => Harness.Read(folder, "ZalnoLio.txt").Contains(": Error:\t")));
                }
                finally
                {
                    // The program is killed in any case, because the test only checks the log.
                    program.Kill();
                }
            }
        }

        [Fact]
        public void MainWindowShowsTheCasinoPageWithItsLanguage()
        {
            string folder = Harness.NewWorkingFolder();
            // mainURL names another host, yet the address below is still the appdomain page, so
            // the start address does not come from that setting.
            Properties.Settings.Default.mainURL = "elsewhere.example";
            using (TestServer server = TestServer.Versions(Harness.Version))
            {
                using (Form1 form = Harness.StartForm(server))
                {
                    Assert.Equal("ZalnoLio", form.Text);
                    Assert.Equal(new Size(1000, 800), form.MinimumSize);
                    // With no Lang.txt, the address carries only dwapp=true.
                    Assert.Equal("https://app.appdomain.example/app/reg/ZalnoLio/?dwapp=true", ClassMain.browser.Text);
                }
                // A Lang.txt holding de puts m_Lang=de ahead of dwapp=true.
                File.WriteAllText(Path.Combine(folder, "Lang.txt"), "de");
                using (Form1 form = Harness.StartForm(server))
                    Assert.Equal("https://app.appdomain.example/app/reg/ZalnoLio/?m_Lang=de&dwapp=true", ClassMain.browser.Text);
            }
        }

        [Fact]
        public void WindowPlacementIsSavedOnCloseAndRestoredNormal()
        {
            Harness.NewWorkingFolder();
            using (TestServer server = TestServer.Versions(Harness.Version))
            {
                Form1 form = Harness.StartForm(server);
                // Normal state, so that the location and size take effect and are what Close
                // saves.
                form.WindowState = FormWindowState.Normal;
                form.Location = new Point(30, 40);
                form.Size = new Size(1100, 900);
                form.Close();
                // The form is waited for because, with the page ready, the close does not finish
                // at once.
                Assert.True(Harness.WaitUntil(() => form.IsDisposed));
                using (Form1 next = Harness.StartForm(server))
                {
                    Assert.Equal(FormWindowState.Normal, next.WindowState);
                    Assert.Equal(new Point(30, 40), next.Location);
                    Assert.Equal(new Size(1100, 900), next.Size);
                }
                Properties.Settings.Default.F1State = FormWindowState.Minimized;
                // A saved Minimized state comes back as Normal, so the window does not start
                // minimized.
                using (Form1 next = Harness.StartForm(server))
                    Assert.Equal(FormWindowState.Normal, next.WindowState);
            }
        }

        [Fact]
        public void OldInstallIsRemovedShortlyAfterStart()
        {
            // Makes a new working folder act as Program Files (x86), holding an old ZalnoLio
            // folder with an Uninstall.exe and a Programs\ZalnoLio folder.
            string OldInstall()
            {
                string newFolder = Harness.NewWorkingFolder();
                System.Environment.SetEnvironmentVariable("ProgramFiles(x86)", newFolder);
                Directory.CreateDirectory(Path.Combine(newFolder, "ZalnoLio"));
                File.WriteAllText(Path.Combine(newFolder, "ZalnoLio", "Uninstall.exe"), "");
                Directory.CreateDirectory(Path.Combine(newFolder, "Programs", "ZalnoLio"));
                return newFolder;
            }
            string folder = OldInstall();
            string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ZalnoLio";
            // tracelog.cfg turns on the Info lines of ZalnoLio.txt, which the checks below read.
            File.WriteAllText("tracelog.cfg", "");
            // An empty uninstall key under HKEY_LOCAL_MACHINE, which the removal is expected to
            // delete too.
            Registry.LocalMachine.CreateSubKey(uninstallKey).Dispose();
            using (TestServer server = TestServer.Versions(Harness.Version))
            using (Harness.StartForm(server))
                Assert.True(Harness.WaitUntil(() => Harness.Read(folder, "ZalnoLio.txt").Contains("Process of aninstall old sofware completed")));
            // Checked after the form is disposed, once the completion line is in the log: both
            // folders and the key must be gone.
            Assert.False(Directory.Exists(Path.Combine(folder, "Programs", "ZalnoLio")));
            Assert.False(Directory.Exists(Path.Combine(folder, "ZalnoLio")));
            Assert.Null(Registry.LocalMachine.OpenSubKey(uninstallKey));
            Assert.Contains("Registry uninstall link", Harness.Read(folder, "ZalnoLio.txt"));

            // Without the rights to remove the old install, the error is logged and the program stays open.
            folder = OldInstall();
            // Read and execute only, so Programs\ZalnoLio cannot be deleted from it.
            Process.Start("chmod", "555 " + Path.Combine(folder, "Programs")).WaitForExit();
            // The program runs as its own process with rights dropped, because root's capabilities
            // would let it delete the folder despite its permissions.
            using (TestServer server = TestServer.Versions(Harness.Version))
            using (Process program = Harness.RunProgram(folder, server.Url, withoutRights: true))
            {
                try
                {
                    // The failure shows up as an Error line starting with the access message, and
                    // the program keeps running.
                    Assert.True(Harness.WaitUntil(() => Harness.Read(folder, "ZalnoLio.txt").Contains(": Error:\tAccess to the path")));
                    Assert.False(program.HasExited);
                }
                finally
                {
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }

        [Fact]
        public void TraceLogHoldsInfoLinesOnlyWithTracelogCfg()
        {
            string folder = Harness.NewWorkingFolder();
            using (TestServer server = TestServer.Versions(Harness.Version))
            {
                // Without tracelog.cfg, no Info line is written at all.
                using (Harness.StartForm(server))
                    Assert.DoesNotContain("Info", Harness.Read(folder, "ZalnoLio.txt"));
                File.WriteAllText("tracelog.cfg", "");
                // With tracelog.cfg, the address being opened is logged as an Info line.
                using (Harness.StartForm(server))
                    Assert.Contains(": Info:\topening https://app.appdomain.example/app/reg/ZalnoLio/?dwapp=true", Harness.Read(folder, "ZalnoLio.txt"));
            }
        }

        [Fact]
        public void CustomSkinNamesTheTestCasino()
        {
            Harness.NewWorkingFolder();
            // customskin.cfg holding Skin, together with the app name TestCasino, gives the window
            // the title Skin.
            File.WriteAllText("customskin.cfg", "Skin");
            ClassMain.m_appName = "TestCasino";
            try
            {
                using (TestServer server = TestServer.Versions(Harness.Version))
                using (Form1 form = Harness.StartForm(server))
                    Assert.Equal("Skin", form.Text);
            }
            finally
            {
                // m_appName is static, so it is set back for the tests that follow.
                ClassMain.m_appName = "ZalnoLio";
            }
        }

        [Fact]
        public void UrlIsValidOnlyBelow400()
        {
            using (TestServer ok = new TestServer(200, "ok"))
            using (TestServer missing = new TestServer(404, ""))
            using (TestServer failing = new TestServer(500, ""))
            {
                // A 200 answer counts as valid, while 404 and 500 do not.
                Assert.True(new ClassMain().UrlIsValid(ok.Url));
                Assert.False(new ClassMain().UrlIsValid(missing.Url));
                Assert.False(new ClassMain().UrlIsValid(failing.Url));
            }
        }
    }
}
