// Stand-in for Microsoft's WebView2 WinForms control (Microsoft.Web.WebView2), which needs Edge's WebView2 runtime
// on Windows. It keeps only what the plug-in calls and answers the DevTools methods it sends from their
// parameters; it fetches nothing from the network and runs no script. While Fetch is enabled it holds each navigation
// until the plug-in continues it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using MongoDB.Bson;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
        public string UserDataFolder { get; set; }
    }

    public class WebView2 : Control
    {
        private Uri source;
        public CoreWebView2CreationProperties CreationProperties { get; set; } = new();
        public CoreWebView2 CoreWebView2 { get; private set; }
        public event EventHandler CoreWebView2InitializationCompleted;
        public event EventHandler NavigationCompleted;

        /// <summary>Setting it navigates there: the view is initialised first where it isn't yet.</summary>
        public Uri Source
        {
            get => source;
            set
            {
                EnsureCoreWebView2Async();
                CoreWebView2.Request(value, () =>
                {
                    source = value;
                    Text = value.ToString();
                    Invalidate();
                    NavigationCompleted?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        protected override void OnPaint(PaintEventArgs e) => TextRenderer.DrawText(e.Graphics, Text, Font, System.Drawing.Point.Empty, ForeColor, TextFormatFlags.NoPrefix);

        /// <summary>
        /// Initialises synchronously and raises CoreWebView2InitializationCompleted before
        /// returning a finished task, unlike WebView2, where initialisation completes later and the
        /// event follows asynchronously.
        /// </summary>
        public Task EnsureCoreWebView2Async()
        {
            if (CoreWebView2 == null)
            {
                Directory.CreateDirectory(CreationProperties.UserDataFolder ?? Path.Combine(Path.GetTempPath(), "WebView2"));
                CoreWebView2 = new CoreWebView2(this);
                CoreWebView2InitializationCompleted?.Invoke(this, EventArgs.Empty);
            }
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All, Document, Stylesheet, Image, Media, Font, Script, XmlHttpRequest, Fetch, Other }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; set; }
        public CoreWebView2WebResourceContext ResourceContext { get; set; }
    }

    public class CoreWebView2DevToolsProtocolEventReceivedEventArgs : EventArgs
    {
        public string EventName { get; set; }
        public string ParameterObjectAsJson { get; set; }
    }

    public class CoreWebView2
    {
        public const string Version = "WebView2-Stand-in/1.0";
        private readonly WinForms.WebView2 view;
        private readonly HashSet<string> enabledDomains = new();
        private readonly Dictionary<string, Action> pausedRequests = new();
        private int requestCount;

        public CoreWebView2(WinForms.WebView2 view) => this.view = view;

        public event EventHandler<CoreWebView2DevToolsProtocolEventReceivedEventArgs> DevToolsProtocolEventReceived;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
        public event EventHandler ProcessFailed;

        /// <summary>
        /// Always answers the string null without running the script, unlike WebView2, which runs
        /// it in the page and returns its result as JSON.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string script) => Task.FromResult("null");

        public bool IsDevToolsProtocolEventAvailable(string eventName) => enabledDomains.Contains(eventName.Split('.')[0]);

        // Nothing is fetched, so no request ever reaches a filter.
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context) { }

        /// <summary>Loads at once; while Fetch is enabled the request is paused, as in a browser, until Fetch.continueRequest.</summary>
        internal void Request(Uri uri, Action load)
        {
            if (!enabledDomains.Contains("Fetch"))
            {
                load();
                return;
            }
            var requestId = $"interception-job-{++requestCount}";
            pausedRequests[requestId] = load;
            var parameters = new BsonDocument { { "requestId", requestId }, { "request", new BsonDocument("url", uri.ToString()) } };
            DevToolsProtocolEventReceived?.Invoke(this, new() { EventName = "Fetch.requestPaused", ParameterObjectAsJson = parameters.ToJson() });
        }

        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            var parameters = BsonDocument.Parse(parametersAsJson);
            var domain = methodName.Split('.')[0];
            switch (methodName.Substring(domain.Length + 1))
            {
                case "enable": enabledDomains.Add(domain); return Task.FromResult("{}");
                case "disable": enabledDomains.Remove(domain); return Task.FromResult("{}");
            }
            if (methodName == "Page.navigate")
            {
                view.Source = new Uri(parameters["url"].AsString);
                return Task.FromResult(new BsonDocument("frameId", view.GetHashCode().ToString()).ToJson());
            }
            if (methodName == "Fetch.continueRequest" && pausedRequests.TryGetValue(parameters["requestId"].AsString, out var load))
            {
                pausedRequests.Remove(parameters["requestId"].AsString);
                load();
                return Task.FromResult("{}");
            }
            if (methodName == "Browser.getVersion")
                return Task.FromResult(new BsonDocument { { "protocolVersion", "1.3" }, { "product", Version } }.ToJson());
            // Any method not handled above throws here, unlike WebView2, which passes the method
            // to the browser and returns the browser's JSON reply.
            throw new InvalidOperationException($"{methodName} is not answered by this WebView2 stand-in");
        }
    }
}
