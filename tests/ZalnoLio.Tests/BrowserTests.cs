/*
 * Exercises the handlers that the program attaches to its ChromiumWebBrowser: request rewriting,
 * popup, menu and dialog handling, plugin policy, and the closing rules that the page bridge
 * drives. Each test starts a Form1 against a local version server, then reaches the handlers
 * through the static ClassMain.browser and casts each handler property to the program's own type.
 * The page bridge is the object registered as callbackObj in the browser's object repository. The
 * browser and the bridge's flags are static, so later tests see what earlier ones left behind, and
 * a flag a test changes is set back afterwards.
 */
using CefSharp;
using spaceNameMain;
using Xunit;

namespace ZalnoLio.Tests
{
    public class BrowserTests
    {
        /// <summary>
        /// Bare IRequest whose Url the resource handler can read and overwrite, so the test sees
        /// the rewritten address.
        /// </summary>
        class Request : IRequest
        {
            public string Url { get; set; }
        }

        class MenuModel : IMenuModel
        {
            public bool Cleared;
            public void Clear() { Cleared = true; }
        }

        /// <summary>
        /// Answer stays null until Continue is called, so Assert.True on it fails both when the
        /// dialog is refused and when it is never answered.
        /// </summary>
        class DialogCallback : IJsDialogCallback
        {
            public bool? Answer;
            public void Continue(bool success) { Answer = success; }
        }

        /// <summary>
        /// Uses the program's own file version, so the versions match and the browser opens; the
        /// server is disposed as soon as StartForm returns, which is after the page has reported
        /// ready.
        /// </summary>
        static Form1 StartForm()
        {
            Harness.NewWorkingFolder();
            using (TestServer server = TestServer.Versions(Harness.Version))
                return Harness.StartForm(server);
        }

        /// <summary>
        /// The bridge object the form registered as callbackObj; if it was not registered, the
        /// dictionary lookup throws KeyNotFoundException.
        /// </summary>
        static CallbackObjectForJs PageBridge()
        {
            return (CallbackObjectForJs)ClassMain.browser.JavascriptObjectRepository.Objects["callbackObj"];
        }

        [Fact]
        public void RequestRulesRewriteTheBrowsersRequests()
        {
            using (StartForm())
            {
                bool disableDefaultHandling = false;
                // Every argument except the navigation flag is null, so this only works while
                // choosing the handler does not depend on browser, frame or request.
                IResourceRequestHandler handler = ClassMain.browser.RequestHandler.GetResourceRequestHandler(null, null, null, null, true, false, null, ref disableDefaultHandling);
                Request request = new Request();
                // Feeds one address through OnBeforeResourceLoad, which must allow the load, and
                // returns the address as the handler left it.
                string Load(string url)
                {
                    request.Url = url;
                    Assert.Equal(CefReturnValue.Continue, handler.OnBeforeResourceLoad(null, null, null, request, null));
                    return request.Url;
                }
                // A casino path becomes the app registration path on the same host:
                // /casino/ZalnoLio/ turns into /app/reg/ZalnoLio/.
                Assert.Equal("https://app.casinohost.example/app/reg/ZalnoLio/", Load("https://app.casinohost.example/casino/ZalnoLio/"));
                // A sign-up address gets &isDownloadApp=true&redirect=true appended to its query.
                string signUp = Load("https://signup-portal.example/?name=player_registration");
                Assert.Equal("https://signup-portal.example/?name=player_registration&isDownloadApp=true&redirect=true", signUp);
                // Loading the rewritten sign-up address again leaves it unchanged, so the
                // parameters are not added a second time.
                Assert.Equal(signUp, Load(signUp));
                // A webhost1 registration address carrying isDownloadApp moves to the appdomain
                // host and loses both its ZalnoLio segment and its query.
                Assert.Equal("https://app.appdomain.example/app/reg/", Load("https://app.webhost1.example/app/reg/ZalnoLio/?a=1&isDownloadApp=true"));
                // MainLobby.html is cut off together with the slash before it, leaving
                // .../app/reg/ZalnoLio.
                Assert.Equal("https://app.appdomain.example/app/reg/ZalnoLio", Load("https://app.appdomain.example/app/reg/ZalnoLio/MainLobby.html"));
                // An address that matches no rule passes through unchanged, query included.
                Assert.Equal("https://other.example/page?x=1", Load("https://other.example/page?x=1"));
            }
        }

        [Fact]
        public void PopupsMenuAndDialogsAreHandled()
        {
            using (StartForm())
            {
                MenuModel menu = new MenuModel();
                DialogCallback dialog = new DialogCallback();
                bool suppress = false;
                // OnOpenUrlFromTab returns true, which in CefSharp cancels opening the new tab or
                // window.
                Assert.True(((MyContextHandler)ClassMain.browser.RequestHandler).OnOpenUrlFromTab(null, null, null, "https://popup.example/", default(WindowOpenDisposition), true));
                ((MyCustomMenuHandler)ClassMain.browser.MenuHandler).OnBeforeContextMenu(null, null, null, null, menu);
                // Clearing the model leaves the context menu with no entries.
                Assert.True(menu.Cleared);
                // The dialog is reported as handled and is answered with success true, so the
                // page's dialog is accepted without being shown.
                Assert.True(((MyJsDialogHandler)ClassMain.browser.JsDialogHandler).OnJSDialog(null, null, "", default(CefJsDialogType), "hi", "", dialog, ref suppress));
                Assert.True(dialog.Answer);
            }
        }

        [Fact]
        public void FlashPluginIsAllowedAndOthersAreLeftToTheBrowser()
        {
            MyRequestContextHandler handler = new MyRequestContextHandler();
            PluginPolicy policy = PluginPolicy.Block;
            // Flash is allowed and reported as handled; the PDF viewer gets false with its policy
            // left as it was, so the browser decides.
            Assert.True(handler.OnBeforePluginLoad("application/x-shockwave-flash", "", true, "", new WebPluginInfo { Name = "Shockwave Flash" }, ref policy));
            Assert.Equal(PluginPolicy.Allow, policy);
            policy = PluginPolicy.Block;
            Assert.False(handler.OnBeforePluginLoad("application/pdf", "", true, "", new WebPluginInfo { Name = "PDF Viewer" }, ref policy));
            Assert.Equal(PluginPolicy.Block, policy);
        }

        [Fact]
        public void ExitClosesAtOnceBeforeThePageIsReadyAndAsksThePageAfter()
        {
            Harness.NewWorkingFolder();
            using (TestServer server = TestServer.Versions(Harness.Version))
            {
                // Does not wait for the page: a close before the page is ready disposes the form
                // at once.
                Form1 early = Harness.StartForm(server, false);
                early.Close();
                Assert.True(early.IsDisposed);
                // The result is not checked; the wait only lets the first start settle before the
                // next StartForm resets the bridge's flags.
                Harness.WaitUntil(() => CallbackObjectForJs.bUseJavascript);

                Form1 form = Harness.StartForm(server);
                form.Close();
                // Once the page is ready, Close first sets the exit error timer flag, and the form
                // is disposed only later, with bExitWithoutPrompt still true.
                Assert.True(ClassMain._bExitFunctionErrorTimer);
                Assert.True(Harness.WaitUntil(() => form.IsDisposed));
                Assert.True(CallbackObjectForJs.bExitWithoutPrompt);
            }
        }

        [Fact]
        public void PageBridgeClosesOnScriptErrorOnlyWhileTheExitErrorTimerRuns()
        {
            Form1 form = StartForm();
            // With the flag off, a script error reported by the page leaves the form open; with
            // the flag on, the same call closes it.
            ClassMain._bExitFunctionErrorTimer = false;
            PageBridge().onJavaScriptErrorOccurred();
            Assert.False(form.IsDisposed);
            ClassMain._bExitFunctionErrorTimer = true;
            PageBridge().onJavaScriptErrorOccurred();
            Assert.True(Harness.WaitUntil(() => form.IsDisposed));
            // Set back because the flag is static and would otherwise carry into later tests.
            ClassMain._bExitFunctionErrorTimer = false;

            form = StartForm();
            // A logout from the page closes the form as well.
            PageBridge().executeLogout();
            Assert.True(Harness.WaitUntil(() => form.IsDisposed));
        }
    }
}
