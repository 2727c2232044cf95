/*
 * Drives the embedded view through its own DevTools protocol rather than a separate driver
 * program. ConnectAsync initialises the view and builds a context bound to it. It then turns a
 * process failure into CloseByUser, lets SetupPlaywright subscribers prepare the context and reads
 * the browser version. Every Google command goes through the context's Call, which serialises the
 * parameters to JSON and parses the reply. Call needs a View, which only ConnectAsync sets, so a
 * context from ChromeDriverFactory.CreateAsync cannot send commands by itself.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebView = Microsoft.Web.WebView2.WinForms.WebView2;

namespace Obsalin.WebView2.Page
{
    public class ChromeDriverFactoryOptions
    {
        public string DriverName;

        public ChromeDriverFactoryOptions(AppSession session) => DriverName = session.DriverName;
    }

    public static class ChromeDriverFactory
    {
        public static Task<WebView2DevToolsContext> CreateAsync(ChromeDriverFactoryOptions options) => Task.FromResult(new WebView2DevToolsContext(options));
    }

    /// <summary>
    /// The driver: the view's own DevTools protocol
    /// </summary>
    public class WebView2DevToolsContext
    {
        /// <summary>
        /// Static, so one handler applies to every context ConnectAsync creates; the sender is the
        /// new context.
        /// </summary>
        public static event EventHandler SetupPlaywright;
        /// <summary>The browser behind the view went away.</summary>
        public event EventHandler CloseByUser;
        public ChromeDriverFactoryOptions Options { get; }
        public string BrowserVersion { get; private set; }
        public WebView View { get; private set; }
        public Google Google { get; }

        public WebView2DevToolsContext(ChromeDriverFactoryOptions options)
        {
            Options = options;
            Google = new Google(this);
        }

        public static async Task<WebView2DevToolsContext> ConnectAsync(WebView view, ChromeDriverFactoryOptions options)
        {
            await view.EnsureCoreWebView2Async();
            var context = new WebView2DevToolsContext(options) { View = view };
            view.CoreWebView2.ProcessFailed += context.OnProcessFailed;
            // Raised before the version query, so subscribers such as Helper.SetupPlaywright run
            // before the first command is sent.
            SetupPlaywright?.Invoke(context, EventArgs.Empty);
            context.BrowserVersion = await context.Google.GetVersion();
            return context;
        }

        /// <summary>
        /// Any browser process failure is reported to subscribers as CloseByUser.
        /// </summary>
        private void OnProcessFailed(object sender, EventArgs e) => CloseByUser?.Invoke(this, e);

        public Task DisposeAsync()
        {
            // Only unhooks the failure handler; the view itself is left for its owner to dispose.
            if (View?.CoreWebView2 != null) View.CoreWebView2.ProcessFailed -= OnProcessFailed;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Null parameters are sent as {}; the reply string must parse as a JSON object.
        /// </summary>
        internal async Task<JObject> Call(string method, object parameters = null) =>
            JObject.Parse(await View.CoreWebView2.CallDevToolsProtocolMethodAsync(method, JsonConvert.SerializeObject(parameters ?? new { })));
    }

    /// <summary>
    /// The driver's commands, sent through the view's DevTools protocol: nothing is downloaded and no program started
    /// </summary>
    public class Google
    {
        private readonly WebView2DevToolsContext Context;

        public Google(WebView2DevToolsContext context) => Context = context;

        /// <summary>The driver is the view itself, so there is nothing to download.</summary>
        public Task DownloadDriverAsync() => Task.CompletedTask;

        public Task StartDriverAsync() => Context.Call("Runtime.enable");

        /// <summary>
        /// Reads the product field of the reply; a missing field gives null.
        /// </summary>
        public async Task<string> GetVersion() => (string)(await Context.Call("Browser.getVersion"))["product"];

        /// <summary>The version the driver speaks to: the context's BrowserVersion when it suits.</summary>
        public Task<string> IsVersionSuitable(WebView2DevToolsContext driver) => driver.Google.GetVersion();

        /// <summary>
        /// Sends Page.navigate with only the url.
        /// </summary>
        public Task LoadDevToolCDPAsync(string url, int tab) => Context.Call("Page.navigate", new { url });
    }
}
