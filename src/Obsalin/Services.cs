/*
 * Holds the plug-in's shared services: a MongoDB database opened on first request, the log tab,
 * the result tab with its grid and Excel export, and the embedded browser. AxScrape binds its own
 * DataTable to the grid and reports each export through the AxLog's AddLog callback. AxBrowser
 * builds its view from an ObsalinBrowserConfig. Once the view is initialised, it listens for
 * DevTools events and navigates to the opening URL. It raises BrowserReady, and DriverInitiated
 * when AutoInitDriver is set, on the first completed navigation only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using MiniExcel = MiniExcelLibs.MiniExcel;
using MongoDB.Driver;
using Obsalin.Models;
using Obsalin.Shared;
using WebView = Microsoft.Web.WebView2.WinForms.WebView2;

namespace Obsalin.Services
{
    /// <summary>
    /// The MongoDB database; OBSALIN_MONGODB holds its URL, database name included.
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// Null until ConnectionMongoDb runs; after that, later calls reuse the same database
        /// object.
        /// </summary>
        public static IMongoDatabase db;

        public static void ConnectionMongoDb()
        {
            // Makes repeat calls do nothing, so the client is built only once.
            if (db != null) return;
            // Without the environment variable the local default is used; MongoUrl takes the
            // database name from the URL's path, so the default gives obsalin.
            var url = new MongoUrl(Environment.GetEnvironmentVariable("OBSALIN_MONGODB") ?? "mongodb://127.0.0.1:27017/obsalin");
            db = new MongoClient(url).GetDatabase(url.DatabaseName);
        }

        /// <summary>
        /// Does all its work synchronously; the task it returns is already complete.
        /// </summary>
        public static Task ConnectionMongoDbAsync()
        {
            ConnectionMongoDb();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The log tab
    /// </summary>
    public class AxLog
    {
        private readonly RichTextBox Rtb;
        public readonly Action<string, string, bool> AddLog;
        private readonly Action<int, string> UpdateWaiting;

        public AxLog(RichTextBox rtb, Action<string, string, bool> addLog, Action<int, string> updateWaiting)
        {
            Rtb = rtb;
            AddLog = addLog;
            UpdateWaiting = updateWaiting;
        }

        /// <summary>
        /// Putting the caret at the end of the text and scrolling to it shows the newest line;
        /// there is no await, so it finishes before returning.
        /// </summary>
        public async Task ScrollBottom()
        {
            Rtb.SelectionStart = Rtb.TextLength;
            Rtb.ScrollToCaret();
        }

        /// <summary>
        /// Modal Yes/No box owned by the log box's form; true only for Yes.
        /// </summary>
        public async Task<bool> Confirm(string message) =>
            MessageBox.Show(Rtb.FindForm(), message, "Obsalin", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        /// <summary>
        /// Clears the waiting display through the host's callback with a zero count and empty text.
        /// </summary>
        public void Stop() => UpdateWaiting(0, "");
    }

    /// <summary>
    /// The result tab: the products found, their grid and the buttons that act on them
    /// </summary>
    public class AxScrape
    {
        /// <summary>
        /// Its Subject and Data columns are both what the grid shows and what ExportData writes.
        /// </summary>
        public readonly DataTable DataTable = new();
        /// <summary>
        /// GetCurrentCount counts this list, not the table's rows, so the two are kept separately.
        /// </summary>
        public List<MongoProductList> ListData = new();
        public event EventHandler<string> OpenUrl;
        private readonly AxLog Log;
        private readonly Control ExportButton, ContinueButton;

        public AxScrape(DataGridView grid, AxLog log, Control exportButton, Control continueButton)
        {
            Log = log;
            ExportButton = exportButton;
            ContinueButton = continueButton;
            DataTable.Columns.Add(nameof(MongoProductList.Subject));
            DataTable.Columns.Add(nameof(MongoProductList.Data));
            grid.DataSource = DataTable;
            // Header cells have index -1 and are skipped; only a string cell starting with http
            // raises OpenUrl with that link.
            grid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && grid[e.ColumnIndex, e.RowIndex].Value is string link && link.StartsWith("http")) OpenUrl?.Invoke(this, link);
            };
        }

        public void ButtonVisible()
        {
            ButtonVisible(ExportButton, true);
            ButtonVisible(ContinueButton, true);
        }

        /// <summary>
        /// Called with one argument it disables the button, since enabled defaults to false.
        /// </summary>
        public void ButtonVisible(Control button, bool enabled = false) => button.Enabled = enabled;

        public void ShowHide(bool visible, Control button) => button.Visible = visible;

        /// <summary>Writes the table to an .xlsx file; "" chooses one under App.PathApp.</summary>
        public void ExportData(string file)
        {
            // An empty name becomes a file named by the current time in yyyyMMdd-HHmmss form, in
            // an Obsalin folder under App.PathApp.
            if (file == "") file = Path.Combine(App.PathApp, "Obsalin", $"Export-{DateTime.Now:yyyyMMdd-HHmmss}.xlsx");
            // Creates the folder before saving; the name must include a folder, because a bare
            // file name gives an empty directory name, which CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // overwriteFile replaces an existing file of that name instead of failing.
            MiniExcel.SaveAs(file, DataTable, overwriteFile: true);
            Log.AddLog("Export", file, false);
        }

        public string GetCurrentCount() => ListData.Count.ToString();

        /// <summary>
        /// Shows both buttons again; this changes visibility only, while ButtonVisible sets the
        /// enabled state.
        /// </summary>
        public void Stop()
        {
            ShowHide(true, ExportButton);
            ShowHide(true, ContinueButton);
        }
    }

    public class ObsalinBrowserConfig
    {
        public bool IsDefaultImageDetection, AutoInitBrowser, AutoInitDriver, AutoOpenDevTools, IsAllowImages, DeleteFolderBeforeStart, IsDebug;
        public string SessionFolder, OpeningUrl;
    }

    public class ObsalinEventArgs : EventArgs
    {
        public string Json;
    }

    /// <summary>
    /// The embedded browser: a view kept in cfg.SessionFolder that opens cfg.OpeningUrl
    /// </summary>
    public class AxBrowser
    {
        public readonly ObsalinBrowserConfig Cfg;
        public readonly WebView WebView;
        public event Action BrowserInitiated, BrowserReady, DriverInitiated;
        public event EventHandler<ObsalinEventArgs> ResponseFiltered;

        public AxBrowser(ObsalinBrowserConfig cfg)
        {
            Cfg = cfg;
            // Deleting the user data folder before the view exists makes the run start without the
            // saved browser session.
            if (cfg.DeleteFolderBeforeStart && Directory.Exists(cfg.SessionFolder)) Directory.Delete(cfg.SessionFolder, true);
            WebView = new WebView { Dock = DockStyle.Fill };
            // The data folder has to be set before initialisation starts, so it is assigned ahead
            // of EnsureCoreWebView2Async.
            WebView.CreationProperties.UserDataFolder = cfg.SessionFolder;
            // Everything in this handler needs CoreWebView2, which exists only once initialisation
            // has completed.
            WebView.CoreWebView2InitializationCompleted += (s, e) =>
            {
                BrowserInitiated?.Invoke();
                // A paused response that the Fetch filter let through.
                WebView.CoreWebView2.DevToolsProtocolEventReceived += (o, a) =>
                {
                    // Request-stage pauses carry no responseStatusCode and are ignored, so only
                    // response-stage pauses reach ResponseFiltered, with their raw JSON.
                    if (a.EventName == "Fetch.requestPaused" && a.ParameterObjectAsJson.Contains("responseStatusCode")) ResponseFiltered?.Invoke(this, new ObsalinEventArgs { Json = a.ParameterObjectAsJson });
                };
                // Subscribed before Source is set so the opening page's completion is not missed.
                WebView.NavigationCompleted += OnOpeningPageLoaded;
                WebView.Source = new Uri(cfg.OpeningUrl);
            };
            // Without AutoInitBrowser the handler above waits until something else initialises the
            // view.
            if (cfg.AutoInitBrowser) WebView.EnsureCoreWebView2Async();
        }

        private void OnOpeningPageLoaded(object sender, EventArgs e)
        {
            // Unsubscribes itself first, so later navigations raise neither BrowserReady nor
            // DriverInitiated.
            WebView.NavigationCompleted -= OnOpeningPageLoaded;
            BrowserReady?.Invoke();
            if (Cfg.AutoInitDriver) DriverInitiated?.Invoke();
        }

        public void DisposeBrowser() => WebView.Dispose();
    }
}
