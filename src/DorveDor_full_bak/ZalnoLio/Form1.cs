/*
 * Main window that hosts ClassMain. The constructor runs Init before Start, since Start depends on
 * the settings callback and log path set in Init. SettingsHandler maps "get" and "set" onto the
 * application settings. On closing the window geometry is saved before the close is passed to
 * ClassMain, and on load it is restored.
 */
using System;
using System.Windows.Forms;
using spaceNameMain;

namespace ZalnoLio
{
    public partial class Form1 : Form
    {
        private ClassMain _mainLogic = new ClassMain();

        public Form1(string[] args)
        {
            InitializeComponent();

            _mainLogic.Init(this, SettingsHandler);

            _mainLogic.Start(args);
        }
        public String SettingsHandler(String action, String Name, String Value = "")
        {
            String res = "";
            switch (action)
            {
                case "set":
                    // The setting must already exist; each set saves to disk at once.
                    Properties.Settings.Default[Name] = Value;
                    Properties.Settings.Default.Save();
                    break;
                case "get":
                    // A missing or null setting throws here rather than returning an empty string.
                    res = Properties.Settings.Default[Name].ToString();
                    break;
                default:
                    ClassMain.Log("Uncnown action in SettingsHandler (action: " + action + ")", LogType.Info);
                    break;
            }
            return res;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Properties.Settings.Default.F1State = this.WindowState;
            // RestoreBounds keeps the normal-size geometry when the window closes maximized or
            // minimized.
            if (this.WindowState == FormWindowState.Normal)
            {
                Properties.Settings.Default.F1Location = this.Location;
                Properties.Settings.Default.F1Size = this.Size;
            }
            else
            {
                Properties.Settings.Default.F1Location = this.RestoreBounds.Location;
                Properties.Settings.Default.F1Size = this.RestoreBounds.Size;
            }
            // Saved before ClassMain decides whether to cancel, so geometry is stored even when
            // the close is cancelled.
            Properties.Settings.Default.Save();
            this._mainLogic.FormClosing(sender, e);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // A zero width means no settings in this version yet, so Upgrade pulls them from a
            // previous version.
            if (ZalnoLio.Properties.Settings.Default.F1Size.Width == 0)
            {
                ZalnoLio.Properties.Settings.Default.Upgrade();
            }

            if (ZalnoLio.Properties.Settings.Default.F1Size.Width == 0 || ZalnoLio.Properties.Settings.Default.F1Size.Height == 0)
            {
                this.WindowState = FormWindowState.Maximized;
                return;
            }

            // Restore window window location
            this.WindowState = ZalnoLio.Properties.Settings.Default.F1State;
            // A saved minimized state restores as normal so the window does not start hidden.
            if (this.WindowState == FormWindowState.Minimized)
                this.WindowState = FormWindowState.Normal;
            this.Location = ZalnoLio.Properties.Settings.Default.F1Location;
            this.Size = ZalnoLio.Properties.Settings.Default.F1Size;
        }
    }
}
