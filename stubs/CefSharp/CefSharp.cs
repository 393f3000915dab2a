// Stand-in for CefSharp and CefSharp.WinForms, the Chromium browser control, which can't be had here.
// It holds only what ZalnoLio's ClassMain uses. It has no renderer and no script engine: it runs
// the request handlers on its address, shows the resulting address as text, and raises FrameLoadEnd.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp
{
    public static class Cef
    {
        public static void EnableHighDPISupport() { }
        /// <summary>
        /// Here the settings are ignored and nothing starts, unlike CefSharp, where Initialize
        /// starts CEF with the given cache path, command-line arguments and debugging port.
        /// </summary>
        public static void Initialize(CefSettings settings) { }

        private static readonly IRequestContext globalRequestContext = new RequestContext(null, null);

        public static IRequestContext GetGlobalRequestContext()
        {
            return globalRequestContext;
        }
    }

    public class CefSettings
    {
        public int RemoteDebuggingPort { get; set; }
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public string CachePath { get; set; }
        public bool PersistSessionCookies { get; set; }
        public bool PersistUserPreferences { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptObjectRepository
    {
        public readonly Dictionary<string, object> Objects = new Dictionary<string, object>();

        /// <summary>
        /// Here the object is only stored under its name, and isAsync and options are ignored; in
        /// CefSharp a registered object becomes callable from the page's script.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
            Objects[name] = objectToBind;
        }
    }

    // Plugins never load here, so a request context keeps neither its parent nor its handler.
    public class RequestContext : IRequestContext
    {
        public RequestContext(IRequestContext otherContext, IRequestContextHandler requestContextHandler) { }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
    }

    public interface IFrame
    {
        Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl, int startLine);
        void ExecuteJavaScriptAsync(string script, string scriptUrl, int startLine);
    }

    public interface IRequest
    {
        string Url { get; set; }
    }

    public interface IMenuModel
    {
        void Clear();
    }

    public interface IJsDialogCallback
    {
        void Continue(bool success);
    }

    public class WebPluginInfo
    {
        public string Name { get; set; }
    }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
    }

    public interface IResourceRequestHandler
    {
        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
    }

    public interface IRenderProcessMessageHandler
    {
        void OnContextCreated(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
    }

    public interface IContextMenuHandler { }
    public interface IRequestContextHandler { }
    public interface IJsDialogHandler { }
    public interface IWebBrowser { }
    public interface IBrowser { }
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }
    public interface IRequestContext { }
    public interface ICookieManager { }
    public interface IAuthCallback { }
    public interface IResponseFilter { }
    public interface IResponse { }
    public interface IRequestCallback { }
    public interface ISslInfo { }
    public interface ISelectClientCertificateCallback { }
    public interface IDomNode { }
    public class JavascriptException { }

    public enum CefReturnValue { Continue }
    public enum PluginPolicy { Allow, Block }
    public enum CefMenuCommand { }
    public enum CefEventFlags { }
    public enum CefErrorCode { }
    public enum WindowOpenDisposition { }
    public enum CefTerminationStatus { }
    public enum UrlRequestStatus { }
    public enum CefJsDialogType { }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly string address;
        private readonly Frame mainFrame = new Frame();

        public ChromiumWebBrowser(string address)
        {
            this.address = address;
        }

        public ChromiumWebBrowser(string address, IRequestContext requestContext) : this(address)
        {
        }

        public IRenderProcessMessageHandler RenderProcessMessageHandler { get; set; }
        public IJsDialogHandler JsDialogHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public event EventHandler FrameLoadEnd;

        public IFrame GetMainFrame()
        {
            return mainFrame;
        }

        public void ExecuteScriptAsync(string script)
        {
            mainFrame.ExecuteJavaScriptAsync(script, "about:blank", 1);
        }

        // Navigates once the window exists, as Chromium does.
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Request request = new Request { Url = address };
            if (RequestHandler != null)
            {
                // Handlers get null for the browser here, where CefSharp passes the live IBrowser.
                if (RequestHandler.OnBeforeBrowse(this, null, mainFrame, request, false, false))
                    return;
                bool disableDefaultHandling = false;
                IResourceRequestHandler resourceHandler = RequestHandler.GetResourceRequestHandler(this, null, mainFrame, request, true, false, null, ref disableDefaultHandling);
                if (resourceHandler != null)
                    resourceHandler.OnBeforeResourceLoad(this, null, mainFrame, request, null);
            }
            Text = request.Url;
            if (RenderProcessMessageHandler != null)
                RenderProcessMessageHandler.OnContextCreated(this, null, mainFrame);
            // Raised synchronously on the UI thread with plain EventArgs, unlike CefSharp, which
            // raises FrameLoadEnd with FrameLoadEndEventArgs on a CEF thread after the frame has
            // loaded.
            if (FrameLoadEnd != null)
                FrameLoadEnd(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(Text, Font, Brushes.Black, 10, 10);
        }

        private class Request : IRequest
        {
            public string Url { get; set; }
        }

        // No script engine: scripts run nothing, and an evaluation does not succeed.
        private class Frame : IFrame
        {
            public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl, int startLine)
            {
                return Task.FromResult(new JavascriptResponse { Success = false });
            }

            public void ExecuteJavaScriptAsync(string script, string scriptUrl, int startLine) { }
        }
    }
}
