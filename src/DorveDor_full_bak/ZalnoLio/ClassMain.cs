/*
 * Hosts a web application in an embedded Chromium browser inside a WinForms window. Init stores
 * the form and a settings callback, forces the stored mainURL to the built-in domain and sets up
 * the log path. Start then compares the running file version with a remote JSON file; on a
 * mismatch it hands off to an external launcher and exits, otherwise it builds the browser and,
 * one second later, removes an older installation if one is found. Handler classes rewrite
 * outgoing requests, empty the context menu and auto-accept page dialogs. CallbackObjectForJs is
 * exposed to the page as callbackObj and shares static flags with FormClosing, which decide
 * whether closing asks the page, exits at once or is blocked.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;
using System.Drawing;
using System.Reflection;
using Microsoft.Win32;
using CefSharp;
using CefSharp.WinForms;

namespace spaceNameMain
{
    /// <summary>
    /// Keeps most state in static fields (browser, log path, settings callback, flags) that the
    /// handler classes below read directly; Start reaches Cef.Initialize, which CefSharp allows
    /// only once per process, so Init and Start are run on a single instance.
    /// </summary>
    class ClassMain
    {
        /// <summary>
        /// Path segment placed after the host, both in the start address built by InitBrowser and
        /// in the /casino/ rewrite in MyContextHandler, so it needs its leading and trailing slash.
        /// </summary>
        public static string _cNewCasinoLocation = "/app/reg/";
        /// <summary>
        /// Starts as the assembly name and may be replaced in Init from customskin.cfg; it then
        /// names the log file, the update folder, the Start menu folder, the uninstall registry
        /// key, the install folder and the window title.
        /// </summary>
        public static string m_appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        private const string _cDefaultAppDomain = "appdomain.example";
        private const string _cVersionsUrl = "https://download3.appdomain.example/SetupsNew";
        public static bool m_bSanityTestFileLoaded = false;
        public static bool m_bSanityTestRegistrationStep2FileLoaded = false;
        public static ChromiumWebBrowser browser;
        private string m_remoteDebuggingPort = "";
        private Form _thisForm;
        /// <summary>
        /// Set in Init from the presence of tracelog.cfg; while false, Log writes only Error
        /// entries.
        /// </summary>
        private static bool _bLog = false;
        private static string m_logDir;
        /// <summary>
        /// True only during the 50 ms window opened by startExitFunctionErrorTimer;
        /// onJavaScriptErrorOccurred exits the app only inside that window.
        /// </summary>
        public static bool _bExitFunctionErrorTimer = false;
        public static bool m_bLoadDebugregjs = false;
        /// <summary>
        /// Called as (action, name, value): "get" returns the stored value, "set" stores value;
        /// supplied by the form in Init.
        /// </summary>
        public static Func<string, string, string, string> _pf_SettingsHandler;
        /// <summary>
        /// One-shot timer that is replaced on every FrameLoadEnd, so only the last frame load of a
        /// burst triggers continueAfterAllFramesLoaded.
        /// </summary>
        private System.Threading.Timer timerFrameLoadEnd;
        /// <summary>
        /// Read both by InitBrowser, to add the plugin command-line switches, and by
        /// MyRequestContextHandler, to allow or block plugins whose name contains "flash".
        /// </summary>
        public static bool enableFlash = true;
        public static string getDefaultAppDomain()
        {
            return _cDefaultAppDomain;
        }
        /// <summary>
        /// Must run before Start, which relies on the settings callback, the log path and the form
        /// stored here.
        /// </summary>
        public void Init(Form form, Func<string, string, string, string> SettingsHandler)
        {
            // Set before any WebClient or HttpWebRequest is created so the version download in
            // Start uses TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            //========config Customs skin===========
            if (m_appName == "TestCasino" && File.Exists("customskin.cfg"))
            {
                try
                {
                    string customSkin = File.ReadAllText("customskin.cfg");
                    if (customSkin.Length > 0)
                        m_appName = customSkin;
                }
                catch(Exception e)
                {
                    Log(e.Message, LogType.Error);
                }
            }
            _thisForm = form;
            _pf_SettingsHandler = SettingsHandler;
            // Any stored mainURL other than the built-in domain, including an empty one, is
            // overwritten, so InitBrowser always reads the default domain back.
            string url = _pf_SettingsHandler("get", "mainURL", "");
            if (string.IsNullOrEmpty(url)
                || url != getDefaultAppDomain())
            {
                _pf_SettingsHandler("set", "mainURL", _cDefaultAppDomain);
            }
            //========for debug in temp dir===========
            m_logDir = System.Environment.GetEnvironmentVariable("TEMP");
            if (!m_logDir.EndsWith("\\")) m_logDir += "\\";
            m_logDir += m_appName + ".txt";
            // Tracing is switched on only by the presence of tracelog.cfg in the working
            // directory; its content is ignored.
            _bLog = System.IO.File.Exists("tracelog.cfg");
            _thisForm.MinimumSize = new Size(1000, 800);
        }
        public void Start(string[] args)
        {
            // Requires Init to have run; the local FileVersion is compared below with the remote
            // value as an exact string.
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            string currentVersion = fileVersionInfo.FileVersion;
            string updateItem = "version";
            m_remoteDebuggingPort = string.Empty;

            // Exactly two arguments, the first being "Debug", set the Chromium remote debugging
            // port; any other argument list leaves it empty.
            if (args.Length == 2
                && args[0] == "Debug")
                m_remoteDebuggingPort = args[1];

            // Built from the stored versionsURL, not _cVersionsUrl. Ticks count 100 ns units, so
            // dividing by 600000000 yields a number that changes once per minute, which keeps
            // caches from serving an older version.json for longer than that.
            string pathToCheck = _pf_SettingsHandler("get", "versionsURL", "") + "/" + m_appName + "/" + updateItem + ".json?" + DateTime.Now.Ticks / 600000000;
            String versionJson = "";
            try
            {
                // Any download failure ends the process after the warning box, so the app never
                // starts without a successful version check.
                WebClient webClient = new WebClient();
                versionJson = webClient.DownloadString(pathToCheck);
            }
            catch (Exception ex)
            {
                Log(ex.Message, LogType.Error);
                MessageBox.Show("Unable to Start " + m_appName + ".\n\n Please try again later", m_appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.Exit(0);
                return;
            }


            Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(versionJson);
            // The remote JSON must carry the key "currnetVersion" spelled exactly as here.
            string remoteVersion = o["currnetVersion"].ToString();
            // Any difference, older or newer, counts as needing an update.
            if (currentVersion != remoteVersion)
            {
                // The launcher is started only if it sits in the working directory, but the
                // process exits either way; the launcher receives "update <appName> version".
                if (File.Exists("NewVersionLauncher.exe"))
                {
                    Process p = new Process();
                    ProcessStartInfo i = new ProcessStartInfo("NewVersionLauncher.exe");
                    i.Arguments = "update " + m_appName + " " + updateItem;
                    p.StartInfo = i;
                    p.Start();
                }
                Environment.Exit(0);
                return;
            }
            else
            {
                Log(Environment.NewLine + @"****************** New Session ******************", LogType.Info);
                string appFullPath = string.Empty;
                Log("m_appName=" + m_appName, LogType.Info);
                // Browser creation errors are logged inside startBrowser and do not stop the
                // install-folder check below.
                startBrowser();

                // appFullPath starts empty, so this check runs on every start that passes the
                // version check.
                if (string.IsNullOrEmpty(appFullPath))
                {
                    // For an app named X on 64-bit Windows this gives "<ProgramFiles(x86)>\X", and
                    // the old install is detected by "<that>\Uninstall.exe".
                    appFullPath = ClassMain.ProgramFilesx86() + @"\" + m_appName;
                    Log("appFullPath 2 =" + appFullPath, LogType.Info);
                    if (File.Exists(appFullPath + @"\Uninstall.exe"))
                    {
                        Log("file " + appFullPath + @"\Uninstall.exe found", LogType.Info);
                        Log("start uninstall sumulator process", LogType.Info);
                        System.Threading.Timer timer = null;
                        // One-shot thread-pool timer firing after 1000 ms; the variable is
                        // assigned before the callback runs so the callback can dispose its own
                        // timer, and the catch keeps a thrown exception from escaping on the pool
                        // thread, where it would end the process.
                        timer = new System.Threading.Timer((obj) =>
                        {
                            Log("start uninstall sumulator process", LogType.Info);
                            try
                            {
                                simulateUninstaller();
                            }
                            catch (Exception ex)
                            {
                                Log(ex.Message, LogType.Error);
                            }
                            timer.Dispose();
                        }, null, 1000, System.Threading.Timeout.Infinite);


                    }
                    else
                        Log("file " + appFullPath + @"\Uninstall.exe not found", LogType.Info);
                }

            }
        }

        /// <summary>
        /// Opens a 50 ms window during which a page error reported through callbackObj closes the
        /// app; the flag is cleared from a one-shot timer that then disposes itself.
        /// </summary>
        private void startExitFunctionErrorTimer()
        {
            _bExitFunctionErrorTimer = true;
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer((obj) =>
            {
                _bExitFunctionErrorTimer = false;
                timer.Dispose();
            }, null, 50, System.Threading.Timeout.Infinite);
        }
        /// <summary>
        /// Runs from the form's FormClosing handler. With bExitWithoutPrompt set, closing proceeds;
        /// once the page has loaded, the close is cancelled and the page is asked to show its own
        /// exit dialog.
        /// </summary>
        public void FormClosing(object sender, FormClosingEventArgs e)
        {
            if (CallbackObjectForJs.bExitWithoutPrompt)
                return;
            if (CallbackObjectForJs.bUseJavascript)
            {
                //not wait for result
                startExitFunctionErrorTimer();
                // If the page cannot evaluate the call (for example when the function is absent),
                // the flag is set first so the FormClosing raised by Application.Exit returns
                // early instead of cancelling again.
                browser.GetMainFrame().EvaluateScriptAsync("window.desktopAppAPI.popUpExitGameModal()", "about:blank", 1).ContinueWith(t1 =>
                {
                    CefSharp.JavascriptResponse javascriptResponse = t1.Result;
                    if (!javascriptResponse.Success)
                    {
                        CallbackObjectForJs.bExitWithoutPrompt = true;
                        Application.Exit();
                    }
                });
                // Cancelled at once because the script result arrives asynchronously; the page is
                // expected to close the app itself, for example through executeLogout.
                e.Cancel = true;
            }
            else
            {
                // Any answer other than Yes cancels the close and returns focus to the form.
                if (MessageBox.Show("Are you sure you want to exit?", m_appName, MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    _thisForm.Activate();
                }
            }
        }
        /// <summary>
        /// Writes one line per call as "&lt;date time&gt;: &lt;type&gt;:\t&lt;msg&gt;"; Error
        /// entries are always written, others only when tracing is on.
        /// </summary>
        public static void Log(string msg, LogType type= LogType.Info)
        {
            if (_bLog || type== LogType.Error)
            {
                System.IO.StreamWriter log;

                // AppendText creates the file when missing; the file is opened and closed on every
                // call, so no handle stays open between entries.
                log = File.AppendText(m_logDir);

                try
                {
                    string logLine = string.Format("{0:G}: {1}:\t{2}", System.DateTime.Now, type.ToString(), msg);
                    log.WriteLine(logLine);
                }
                finally
                {
                    log.Close();
                }
            }
        }
        /// <summary>
        /// Removes traces of a previous installation in three steps: the Start menu folder, the
        /// uninstall registry entry and the install folder. Registry access needs write rights
        /// under HKLM; an exception there skips the remaining steps and is logged by the timer
        /// callback in Start.
        /// </summary>
        private void simulateUninstaller()
        {
            //Remove Links from Programs Folder
            string linksPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            linksPath = Path.Combine(linksPath, "Programs", m_appName);
            if (Directory.Exists(linksPath))
            {
                Directory.Delete(linksPath, true);
                Log("Start menu link "+linksPath+" was removed", LogType.Info);
            }
            //Remove Uninstall Registry value
            string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + m_appName;
            // The app's own key is opened only to test whether it exists; the deletion is done
            // through its parent key, which must be opened writable.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, true))
            {
                if (key == null)
                {
                    // Falls back to the 32-bit registry view under Wow6432Node when the key is
                    // absent from the native path.
                    keyName = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + m_appName;
                    using (RegistryKey key2 = Registry.LocalMachine.OpenSubKey(keyName, true))
                    {
                        if (key2 != null)
                        {
                            keyName = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                            using (RegistryKey key3 = Registry.LocalMachine.OpenSubKey(keyName, true))
                            {
                                if (key3 != null)
                                {
                                    // DeleteSubKey fails if the app's key has subkeys of its own.
                                    key3.DeleteSubKey(m_appName);
                                    Log("Registry uninstall link " + keyName + " was removed", LogType.Info);
                                }
                            }
                        }
                    }
                }
                else
                {
                    keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                    using (RegistryKey key2 = Registry.LocalMachine.OpenSubKey(keyName, true))
                    {
                        if (key2 != null)
                        {
                            key2.DeleteSubKey(m_appName);
                            Log("Registry uninstall link " + keyName + " was removed", LogType.Info);
                        }
                    }
                }
            }
            //Delete Folder with Files
            {
                // The install folder is resolved from the ProgramFilesX86 special folder, so the
                // path is "<Program Files (x86)>\<appName>".
                string folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                folderPath = Path.Combine(folderPath, m_appName);
                if (Directory.Exists(folderPath))
                {
                    try
                    {
                        if (Directory.Exists(folderPath))
                            DeleteFileSystemInfo(new DirectoryInfo(folderPath));
                    }
                    catch (Exception e)
                    {
                        // A failed folder delete is logged as Info and does not stop the method.
                        Log("it is not possible to delete the file " + folderPath+" Error:"+e.Message, LogType.Info);
                    }
                }
                // Logged whether or not the folder was actually deleted.
                Log("Process of aninstall old sofware completed", LogType.Info);
            }
        }
        /// <summary>
        /// Deletes depth-first: every child is removed before its parent, since a directory must be
        /// empty for Delete to succeed.
        /// </summary>
        static void DeleteFileSystemInfo(FileSystemInfo fsi)
        {
            // Clearing attributes such as ReadOnly first keeps Delete from failing on protected
            // entries.
            fsi.Attributes = FileAttributes.Normal;

            DirectoryInfo di = fsi as DirectoryInfo;
            if (di != null)
            {
                foreach (FileSystemInfo dirInfo in di.GetFileSystemInfos())
                    DeleteFileSystemInfo(dirInfo);
            }

            fsi.Delete();
        }
        /// <summary>
        /// Sets the window title and icon from the app name and an optional icon.ico beside the
        /// executable; any exception while creating the browser is logged, leaving the form without
        /// a browser.
        /// </summary>
        private void startBrowser()
        {
            _thisForm.Text = ClassMain.m_appName;
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\icon.ico"))
                _thisForm.Icon = Icon.ExtractAssociatedIcon(AppDomain.CurrentDomain.BaseDirectory + @"\icon.ico");
            else
                ClassMain.Log("File icon.ico not found", LogType.Info);
            try
            {
                InitBrowser();
            }
            catch (Exception ex)
            {
                ClassMain.Log(ex.Message, LogType.Error);
            }
        }
        void InitBrowser()
        {
            // Settings are applied before Cef.Initialize, since CEF reads them only at
            // initialization.
            CefSettings cefSettings = new CefSettings();
            if (!string.IsNullOrEmpty(m_remoteDebuggingPort))
                cefSettings.RemoteDebuggingPort = Int32.Parse(m_remoteDebuggingPort);
            if (enableFlash)
            {
                // The plugin switches reference a DLL by relative name with a matching version
                // string; they are added only when enableFlash is true.
                cefSettings.CefCommandLineArgs.Add("enable-npapi", "1");
                cefSettings.CefCommandLineArgs["enable-system-flash"] = "1";
                cefSettings.CefCommandLineArgs.Add("ppapi-flash-path", "pepflashplayer32_32_0_0_303.dll");
                cefSettings.CefCommandLineArgs.Add("ppapi-flash-version", "32_0_0_303");
            }
            // Called before Cef.Initialize, as CefSharp requires for high-DPI support.
            Cef.EnableHighDPISupport();
            // Must be set before the object is registered below; it lets page scripts use
            // callbackObj without binding it themselves.
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            // A per-user cache folder together with persisted cookies and preferences keeps the
            // page's sessions across restarts.
            cefSettings.CachePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\CEF";

            cefSettings.PersistSessionCookies = true;
            cefSettings.PersistUserPreferences = true;

            Cef.Initialize(cefSettings);

            string address = "https://app." + _pf_SettingsHandler("get", "mainURL", "") + ClassMain._cNewCasinoLocation + m_appName + "/";
            
            // Appends the contents of Lang.txt as m_Lang; for example "EN" turns ".../X/" into
            // ".../X/?m_Lang=EN", using "&" instead when a query already exists.
            if (File.Exists("Lang.txt") && address.IndexOf("m_Lang=") == -1)
            {
                try
                {
                    string m_Lang ="m_Lang="+ File.ReadAllText("Lang.txt");
                    if (m_Lang.Length > 0)
                        address = address+ (address.IndexOf("?") == -1 ? "?" : "&")+ m_Lang;
                }
                catch (Exception ex)
                {
                    Log(ex.Message, LogType.Error);
                }
            }
            // Adds the dwapp flag once; continuing the example gives
            // ".../X/?m_Lang=EN&dwapp=true".
            if (!address.Contains("dwapp"))
            {
                if (address.Contains("?"))
                    address = address + "&dwapp=true";
                else
                    address = address + "?dwapp=true";
            }
            Log("opening " + address, LogType.Info);

            // A separate request context derived from the global one, so MyRequestContextHandler
            // decides plugin loading for this browser.
            browser = new ChromiumWebBrowser(address, new RequestContext(Cef.GetGlobalRequestContext(), new MyRequestContextHandler()));
            browser.RenderProcessMessageHandler = new MyRenderProcessMessageHandler();
            browser.JsDialogHandler = new MyJsDialogHandler();

            browser.Dock = DockStyle.Fill;

            // Docked to fill the form; the form's minimum size of 1000x800 set in Init bounds the
            // browser area.
            _thisForm.Controls.Add(browser);

            //lets attach our contextMenuHandler to cutsomize it
            browser.MenuHandler = new MyCustomMenuHandler();
            //Attach our custom request handler
            browser.RequestHandler = new MyContextHandler();
           
            // Exposed to page scripts as callbackObj; with async binding, calls from the page
            // return promises rather than values.
            browser.JavascriptObjectRepository.Register("callbackObj", new CallbackObjectForJs(), isAsync: true, options: BindingOptions.DefaultBinder);
            // FrameLoadEnd fires once per frame; each event disposes the pending timer and starts
            // a new 200 ms one, so the continuation runs 200 ms after the last frame finishes
            // loading.
            browser.FrameLoadEnd += (sender,e)=> {
                if (timerFrameLoadEnd != null)
                    timerFrameLoadEnd.Dispose();
                //wait 200 milisec is necessay for webbrowser component to load the js environment
                timerFrameLoadEnd = new System.Threading.Timer((obj) => {
                    timerFrameLoadEnd.Dispose();
                    // From here on, closing the window goes through the page's exit dialog instead
                    // of closing directly.
                    CallbackObjectForJs.bExitWithoutPrompt = false;
                    CallbackObjectForJs.bUseJavascript = true;
                    continueAfterAllFramesLoaded();
                }, null, 200, System.Threading.Timeout.Infinite);

                };
        }
        /// <summary>
        /// Failures while injecting scripts are only logged, leaving the page running without the
        /// injected helpers.
        /// </summary>
        private void continueAfterAllFramesLoaded()
        {
            try
            {
                overrideJavascriptFunctions();
            }
            catch (Exception ex)
            {
                Log(ex.Message, LogType.Error);
            }
        }
        private void overrideJavascriptFunctions()
        {
            // Defines the global function that the window error listener added in
            // MyRenderProcessMessageHandler calls, forwarding each page error to
            // CallbackObjectForJs.
            browser.ExecuteScriptAsync("function onJavaScriptErrorOccurred() {callbackObj.onJavaScriptErrorOccurred();}");
            // Lets the page detect that it runs inside this desktop client.
            browser.ExecuteScriptAsync("var isDownloadApp=true;");
        }
        /// <summary>
        /// A 64-bit process (8-byte pointers) or a 32-bit process on 64-bit Windows
        /// (PROCESSOR_ARCHITEW6432 set) gets the x86 Program Files folder; a 32-bit process on
        /// 32-bit Windows gets the plain one.
        /// </summary>
        static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size 
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        /// <summary>
        /// Sends a HEAD request with a 5 second timeout; only a status from 100 to 399 returns
        /// true, and every other status, protocol error, timeout or other exception returns false.
        /// </summary>
        public bool UrlIsValid(string url)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Timeout = 5000;
                request.Method = "HEAD";

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    int statusCode = (int)response.StatusCode;
                    if (statusCode >= 100 && statusCode < 400) //Good requests
                    {
                        return true;
                    }
                    else if (statusCode >= 500 && statusCode <= 510) //Server Errors
                    {
                        return false;
                    }
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    return false; //Not Found etc.
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
    /// <summary>
    /// Methods of this class are called from page script through callbackObj; its static flags are
    /// shared with ClassMain.FormClosing and the FrameLoadEnd handler.
    /// </summary>
    public class CallbackObjectForJs
    {
        /// <summary>
        /// Start as true and false so that before the page has loaded, closing the window proceeds
        /// without any prompt.
        /// </summary>
        public static bool bExitWithoutPrompt = true;
        public static bool bUseJavascript = false;
        /// <summary>
        /// Flag values passed to mouse_event for a left button press and release.
        /// </summary>
        public const int MOUSEEVENTF_LEFTDOWN = 0x0002;
        public const int MOUSEEVENTF_LEFTUP = 0x0004;

        [DllImport("user32.dll")] private static extern bool SetCursorPos(int x, int y);
        /// <summary>
        /// Mouse event – use the mouse_event API to simulate a mouse click.
        /// </summary>
        /// <param name="dwFlags"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="cButtons"></param>
        /// <param name="dwExtraInfo"></param>
        [DllImport("user32.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);
        //This function clicks in position xpos ypos
        public static void DoMouseClick(int xpos, int ypos)
        {
            Cursor.Position = new Point(xpos, ypos);
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }

        /// <summary>
        /// The msg argument is not used; the signup page opens in the default browser, with the
        /// assembly name rather than m_appName as appName, so a custom skin name is not passed.
        /// </summary>
        public void showMessage(string msg)
        {
            string appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            Process.Start("https://signup-portal.example/?name=player_registration&appName=" + appName + "&langID=EN");
        }
        /// <summary>
        /// Setting the flag first makes the FormClosing raised by Application.Exit return early, so
        /// the app closes without a prompt.
        /// </summary>
        public void executeLogout()
        {
            bExitWithoutPrompt = true;
            Application.Exit();
        }
        /// <summary>
        /// Exits only inside the 50 ms window after a close request; page errors at other times are
        /// ignored.
        /// </summary>
        public void onJavaScriptErrorOccurred()
        {
            if (ClassMain._bExitFunctionErrorTimer)
            {
                CallbackObjectForJs.bExitWithoutPrompt = true;
                Application.Exit();   
            }
        }
        /// <summary>
        /// Hard exit after timeout milliseconds on a pool thread, skipping FormClosing and settings
        /// saving; Timeout.Infinite (-1) never fires.
        /// </summary>
        public void closeClient(int timeout)
        {
            System.Threading.Timer timer2 = null;
            timer2 = new System.Threading.Timer((obj) =>
            {
                Environment.Exit(0);
                timer2.Dispose();
            }, null, timeout, System.Threading.Timeout.Infinite);
        }

    }
    /// <summary>
    /// Clears every menu item and returns false from the other callbacks, so right-clicks show no
    /// context menu.
    /// </summary>
    public class MyCustomMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }
        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }
        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
         
        }
        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }
    }
    public class MyRequestContextHandler : IRequestContextHandler
    {
        public void OnRequestContextInitialized(IRequestContext requestContext)
        {
        }
        public IResourceRequestHandler GetResourceRequestHandler(IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            // Returning null leaves resource loading to the browser-level RequestHandler.
            return null;
        }

        public ICookieManager GetCookieManager()
        {
            return null;
        }

        /// <summary>
        /// Returns true, meaning the policy was overridden, only for plugins whose name contains
        /// "flash", which are allowed or blocked by enableFlash; other plugins keep the default
        /// policy.
        /// </summary>
        public bool OnBeforePluginLoad(string mimeType, string url, bool isMainFrame, string topOriginUrl, WebPluginInfo pluginInfo, ref PluginPolicy pluginPolicy)
        {
            bool bFlash = pluginInfo.Name.ToLower().Contains("flash");
            if (bFlash)
                pluginPolicy = ClassMain.enableFlash? PluginPolicy.Allow: PluginPolicy.Block;
            return bFlash;
        }
    }
    /// <summary>
    /// Serves as both request handler and resource request handler by returning itself, so
    /// OnBeforeResourceLoad sees every resource request.
    /// </summary>
    public class MyContextHandler : IRequestHandler, IResourceRequestHandler
    {
        public bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            return false;
        }
        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return this;
        }
        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }
        public bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            return false;
        }
        public IResponseFilter GetResourceResponseFilter(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return null;
        }
        /// <summary>
        /// Logs each navigation; both branches return false, so no navigation is cancelled here.
        /// </summary>
        public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            ClassMain.Log("OnBeforeBrowse " + request.Url, LogType.Info);
            if (request.Url.Contains("signup-portal") )
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Rewrites URLs in order: /casino/ paths first, then either the signup flags or the
        /// registration and Lobby rewrites, so a URL rewritten by the first step can also match the
        /// later ones.
        /// </summary>
        public CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            Regex rgx = new Regex(@"app.(casinohost|webhost1|tracehost1|appdomain).example/casino/.*");
            if (rgx.IsMatch(request.Url))
            {
                request.Url = request.Url.Replace("/casino/", ClassMain._cNewCasinoLocation);
            }
            if (request.Url.Contains("signup-portal"))
            {
                // Assumes the URL already has a query string, since the flags are appended with
                // "&".
                if (!request.Url.Contains("isDownloadApp"))
                    request.Url = request.Url + "&isDownloadApp=true&redirect=true";
            }
            else
            {
                // The greedy ".*" matches up to the last "&isDownloadApp=true", so everything from
                // the host to that flag is replaced.
                Regex rgx2 = new Regex(@"app.(casinohost|webhost1|tracehost1).example/app/reg.*&isDownloadApp=true");
                if (rgx2.IsMatch(request.Url))
                {
                    request.Url = rgx2.Replace(request.Url, "app."+ClassMain.getDefaultAppDomain() + ClassMain._cNewCasinoLocation);
                }
                Regex rgx3 = new Regex(@"/(\w*)Lobby.html");
                if (rgx3.IsMatch(request.Url))
                {
                    request.Url = rgx3.Replace(request.Url,"");
                }
            }

            return CefReturnValue.Continue;
        }
        public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // Returning false cancels a request whose certificate fails validation.
            return false;
        }
        public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            // Returning true cancels navigations that target a new tab or window, so links opening
            // elsewhere do nothing here.
            return true;
        }
        public void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {
        }
        public bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url)
        {
            return true;
        }
        public bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            return true;
        }
        public void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status)
        {
        }
        public void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
        {
        }
        public void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
        }
        public void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
        {
        }
        public bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return false;
        }
        public bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy, string host, int port, System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
        {
            return true;
        }
    }
    public class MyRenderProcessMessageHandler : IRenderProcessMessageHandler
    {
        public void OnUncaughtException(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, CefSharp.JavascriptException exception)
        {
        }
        public void OnContextCreated(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
            // Runs for every new script context, so each page or frame reports its uncaught errors
            // through the global onJavaScriptErrorOccurred defined by overrideJavascriptFunctions.
            frame.ExecuteJavaScriptAsync("window.addEventListener('error', function(event){ onJavaScriptErrorOccurred(); });", "about:blank", 1);
        }
        public void OnContextReleased(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }
        public void OnFocusedNodeChanged(IWebBrowser browserControl, IBrowser browser, IFrame frame, IDomNode node)
        {
        }
    }
    public class MyJsDialogHandler : IJsDialogHandler
    {
        public bool OnBeforeUnloadDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, string messageText, bool isReload, IJsDialogCallback callback)
        {
            return false;
        }

        public bool OnJSDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, CefJsDialogType dialogType,string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage)
        {
            // Alert, confirm and prompt dialogs are never shown; each is answered as if accepted.
            callback.Continue(true);
            return true;
        }
        public void OnDialogClosed(IWebBrowser browserControl, IBrowser browser)
        {
            //The dialog is no longer displayed and the state associated with the dialog can be reset
        }
        public bool OnJSBeforeUnload(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback)
        {
            // Before-unload prompts are also accepted without being shown, so leaving or closing a
            // page is never held up by the page.
            callback.Continue(true);
            return (true);
        }
        public void OnResetDialogState(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
