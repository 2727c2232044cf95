/*
 * Drives a WebView2-based scraping form: Start builds the log, result grid, session object and
 * embedded browser, then runs the two save timers. The Process button toggles between StartScrape
 * and StopScrape, and the session's state is shared through the AppSession instance. StartScrape
 * records the session in MongoDB, attaches a DevTools driver to the WebView, checks the driver
 * version, opens the listing page and turns on request interception. While it runs, SaveSession
 * writes the session's progress fields and SaveToTelleRex upserts the collected products.
 * SetDataList rebuilds the saved-list tree from the stored sessions of this tool and category.
 */
using AngleSharp.Html.Parser;
using Mapster;
using Microsoft.Web.WebView2.Core;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Obsalin.Helpers;
using Obsalin.Models;
using Obsalin.Services;
using Obsalin.Shared;
using Obsalin.WebView2.Page;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Obsalin
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public partial class FrmAutoscout24Lu : FrmWithCallBack
    {
        /// <summary>
        /// Set by the constructor only when a non-null account is passed; SetupBrowser, StartScrape
        /// and the cache clearing read its code, id, name and role without null checks.
        /// </summary>
        public Account Account;
        public dynamic FrmMenu;

        /// <summary>
        /// Written into every session created by Start and StartScrape, and used as the filter for
        /// all session queries on this form.
        /// </summary>
        public int ToolId = 93;
        public string ToolCode = "";
        public string ToolName = "";
        public string UrlUtama = "";
        /// <summary>
        /// Only ResetCount writes this, setting it back to zero.
        /// </summary>
        public int CountNewMessage = 0;

        private AxLog Log;
        /// <summary>
        /// Wraps the result grid; its ListData holds the scraped items that SaveSession and
        /// SaveToTelleRex persist.
        /// </summary>
        private AxScrape Result;
        private AxBrowser Browser;
        /// <summary>
        /// Stays null until Start runs, so every handler that reads Session needs Start to have
        /// been called first.
        /// </summary>
        private AppSession Session;
        /// <summary>
        /// Assigned only in StartScrape after the DevTools context connects; Stop disposes it
        /// through a null check because it may never have been set.
        /// </summary>
        private WebView2DevToolsContext Driver;

        private bool IsLastSessionNotCompleted = false;
        /// <summary>
        /// Time of the last completed SaveSession write; timer-driven saves within 3 seconds of it
        /// are skipped.
        /// </summary>
        private DateTime LastUpdateSession = DateTime.Now;
        /// <summary>
        /// Column names passed to ListData.ToDataTable during a SaveData save; StartScrape clears
        /// the list at each new run.
        /// </summary>
        private List<string> ResultColumns = new();
        private readonly HtmlParser Parser = new();
        /// <summary>
        /// Fires every 30 seconds once started; Start wires it to SaveSession(false), and each
        /// completed save starts it again.
        /// </summary>
        private readonly System.Timers.Timer timerSaveSetting = new System.Timers.Timer
        {
            Interval = 30000,
            Enabled = false
        };

        /// <summary>
        /// Fires every 3 seconds and calls SaveToTelleRex through OnTimerSaveToDb; Start starts it
        /// and Stop stops it.
        /// </summary>
        private readonly System.Timers.Timer timerSaveToDb = new System.Timers.Timer
        {
            Interval = 3000,
            Enabled = false
        };

        private System.ComponentModel.IContainer components = null;
        private UISplitContainer MainContainer;
        private UITabControl Tab1;
        private TabPage TabProcess;
        private TabPage TabResult;
        private TabPage TabLogs;
        private UIButton BtnProses;
        private UICheckBox IsLoadImages;
        private UIButton BtnExportToExcel;
        private UILabel LblOptions;
        private UILabel LblLimitResults;
        private UITextBox LimitResults;
        private UILabel LblData;
        private UICheckBox IsDebug;
        private UIButton BtnActions;
        private UIProcessBar Progres;
        private UIButton BtnOtherOptions;
        private UIProgressIndicator Waiting;
        private System.Windows.Forms.Timer TimerWaiting;
        private UIComboBox Category;
        private UILabel LblCategory;
        private UIButton BtnContinue;
        private UILabel LblSaveToList;
        private UIComboTreeView SaveToList;
        private UISymbolButton BtnAddList;
        private UISymbolButton BtnRefreshList;
        private UIContextMenuStrip MnActions;
        private ToolStripMenuItem MnClearCache;
        private ToolStripMenuItem MnTest;

        public FrmAutoscout24Lu(Account account, dynamic frmMenu)
        {
            // The designer controls must exist before anything else touches them, so
            // InitializeComponent runs first.
            InitializeComponent();
            if (account != null) Account = account;
            if (frmMenu != null) FrmMenu = frmMenu;
            // Adds the name of the FrmMenu field to the base class's WantCloseForm list.
            this.WantCloseForm.Add(nameof(FrmMenu));
        }

        #region GUI Events

        private void BtnProses_Click(object sender, EventArgs e)
        {
            // One button serves as both start and stop; which action runs depends on the session's
            // processing flag.
            if (Session.IsProcessing == false)
            {
                StartScrape();
            }
            else
            {
                StopScrape();
                // Logged after StopScrape, which blocks on the UI thread until the stop routine
                // returns.
                AddLog(CT.Current.StopByUser, CT.STOPPING, true);
            }
        }
        private void BtnContinue_Click(object sender, EventArgs e)
        {
            // Marshals onto the UI thread before changing the Continue button's visibility through
            // the result wrapper.
            Invoke((Action)(() =>
            {
                Result.ButtonVisible(this.BtnContinue, true);
            }));
        }
        private async void BtnAddList_Click(object sender, EventArgs e)
        {
            string title = "".ST();
            string text = "".ST();

            // The prompt wording depends on the tree: with an item selected it asks for a list
            // name, otherwise for a category name.
            if (StringHelper.IsEmpty(this.SaveToList.Text) == false)
            {
                title = CT.Current.AddList;
                text = CT.Current.ListName;
            }
            else
            {
                title = CT.Current.AddCategory;
                text = CT.Current.CategoryName;
            }

            var inputName = this.InputRequired(title, text, "", CT.Current.CategoryNameMustEmpty);

            await DB.ConnectionMongoDbAsync();
            var listName = this.SaveToList.Text;
            // A null return from the input dialog skips the update, but the tree is refreshed
            // either way; UpdateOneAsync renames only the first session whose ListName equals the
            // selected text.
            if (inputName != null)
                await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS).UpdateOneAsync(
                    Builders<AppSession>.Filter.Eq(l => l.ListName, listName),
                    Builders<AppSession>.Update.Set(u => u.ListName, inputName));

            await SetDataList();
        }
        private async void BtnRefreshList_Click(object sender, EventArgs e)
        {
            this.SaveToList.Items.Clear();
            await SetDataList();
        }
        private void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            Result.ExportData("");
        }
        private void BtnActions_Click(object sender, EventArgs e)
        {
            this.BtnActions.ShowContextMenuStrip(MnActions, 0, this.BtnActions.Height);
        }
        private async void BtnOtherOptions_Click(object sender, EventArgs e)
        {
            await Log.ScrollBottom();
        }
        private async void MnClearCache_Click(object sender, EventArgs e)
        {
            // Runs only after the user confirms in the log panel's dialog.
            if (await this.Log.Confirm("Anda yakin menghapus semua sesi pencarian?"))
            {
                string folder = App.PathSessions;
                if (Directory.Exists(folder))
                {
                    // Only the subdirectories of the sessions folder are deleted, each
                    // recursively; files sitting directly in that folder are left.
                    var result = Directory.GetDirectories(folder);
                    foreach (var item in result)
                    {
                        Directory.Delete(item, true);
                    }
                }

                string folderPublicVerifier = @"\Obsalin\Public-Verifier";
                // Admins clear the "User" subfolder and everyone else clears "Guest", both under
                // the application path.
                var folderGuest = this.Account.Role == CT.ROLE_ADMIN ? "User" : "Guest";

                folder = $@"{App.PathApp}{folderPublicVerifier}\{folderGuest}";
                if (Directory.Exists(folder))
                {
                    await DeleteFolderAsync(folder);
                }
            }
        }
        /// <summary>
        /// Deletes every file and subdirectory inside the folder first and then the empty folder
        /// itself. The method contains no awaits, so all the work happens synchronously before the
        /// returned task completes.
        /// </summary>
        async Task DeleteFolderAsync(string folderPath)
        {
            var result = Directory.GetFileSystemEntries(folderPath);

            foreach (var item in result)
                if (Directory.Exists(item)) Directory.Delete(item, true); else File.Delete(item);

            Directory.Delete(folderPath);
        }
        private void MnTest_Click(object sender, EventArgs e)
        {

        }
        private async void Category_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The category goes into the session before the tree reload because SetDataList
            // filters the stored sessions by Session.Category.
            Session.Category = Category.Text;
            await SetDataList();
        }
        private void LimitResults_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marking the key handled stops the Enter key from being processed further once it
                // has triggered the start/stop toggle.
                e.Handled = true;
                BtnProses_Click(this, e);
            }
        }
        private void LimitResults_TextChanged(object sender, EventArgs e)
        {
            // Only numeric text changes the target; empty or non-numeric input leaves the previous
            // Session.TargetLimit in place.
            if (!String.IsNullOrEmpty(this.LimitResults.Text))
            {
                if (this.LimitResults.Text.IsNumber()) Session.TargetLimit = Convert.ToInt32(this.LimitResults.Text);
            }
        }
        private void IsDebug_CheckedChanged(object sender, EventArgs e)
        {
            Session.IsDebug = this.IsDebug.Checked;
            // Browser is null until SetupBrowser succeeds, so only the session flag is updated
            // before that.
            if (Browser != null) Browser.Cfg.IsDebug = this.IsDebug.Checked;
        }
        private void IsLoadImages_CheckedChanged(object sender, EventArgs e)
        {
            // Changes only the browser config; the session keeps no copy of this setting.
            if (Browser != null) Browser.Cfg.IsAllowImages = this.IsLoadImages.Checked;
        }
        private void TimerWaiting_Tick(object sender, EventArgs e)
        {
            // Resets the progress indicator and disables the timer, so each enable results in a
            // single tick.
            Invoke((Action)(() =>
            {
                this.Waiting.Value = 0;
                if (TimerWaiting.Enabled) TimerWaiting.Enabled = false;
            }));
        }

        #endregion
        #region Event Event
        void OnBrowserInitiated()
        {
            try
            {
                // The progress bar shows Session.Process with a label chosen by state: processing
                // gives RUNNING, otherwise completed gives COMPLETED, and anything else gives
                // PENDING.
                Invoke((Action)(() =>
                {
                    if (Session.IsProcessing)
                    {
                        string text = $"{Session.Method} : {CT.RUNNING}";
                        ProsesBar(Session.Process, text);
                    }
                    else if (Session.IsCompleted)
                    {
                        string text = $"{Session.Method} : {CT.COMPLETED}";
                        ProsesBar(Session.Process, text);
                    }
                    else
                    {
                        string text = $"{Session.Method} : {CT.PENDING}";
                        ProsesBar(Session.Process, text);
                    }
                }));
            }
            catch { }
        }
        async void OnBrowserReady()
        {
            // Nothing happens for a completed session.
            if (Session.IsCompleted == false)
            {
                UpdateWaiting(10, CT.Current.PleaseWaiting);

                if (Session.IsProcessing == false)
                {
                    // When idle, the export button is revealed and the Continue button state is
                    // set through the result wrapper.
                    Result.ShowHide(true, this.BtnExportToExcel);
                    Result.ButtonVisible(this.BtnContinue);
                }
                else
                {
                    string url = Session.Url;
                    // The navigation runs as page script with a 1500 ms setTimeout, so the browser
                    // loads the session URL 1.5 seconds after becoming ready, and the returned
                    // task is not awaited.
                    _ = Browser.WebView.CoreWebView2.ExecuteScriptAsync(@$"setTimeout(() => {{window.location.href='{url}';}},1500)");
                }
            }
        }
        async void OnDriverInitiated()
        {
            // The driver version is logged only while a scrape is running.
            if (Session.IsProcessing)
            {
                this.UpdateWaiting(20, CT.Current.PleaseWaiting);

                string versi = await Driver.Google.GetVersion();
                AddLog($"{CT.Current.VersionOf} {Session.DriverName}", versi, Session.IsDebug);

            }
        }
        void OnResponseFiltered(object sender, ObsalinEventArgs e)
        {
        }
        void OnResultOpenUrl(object sender, string e)
        {
            // new Uri throws for a string that is not an absolute URI, and nothing here catches
            // it.
            Browser.WebView.Source = new Uri(e);
        }
        void OnTimerSaveToDb(object source, EventArgs e)
        {
            try
            {
                timerSaveToDb.Stop();
                SaveToTelleRex();
            }
            catch { }
            finally
            {
                timerSaveToDb.Start();
            }
        }
        #endregion

        private void SetupBrowser()
        {
            // Records how far setup got, so the logged exception says whether it failed while
            // building the browser (1), wiring events (2) or adding the WebView to the panel (3).
            int indicator = 0;
            try
            {
                indicator = 1;
                // The session folder name is built from the account code and id, each followed by
                // the same tool code, so each account gets its own browser profile.
                var path = $@"{App.PathSessions}{this.Account.Code}{CT.TOOL_CODE}{this.Account.Id}{CT.TOOL_CODE}";
                var categoryId = GetCategoryId(Session.Category);
                // The opening URL is the main URL plus the category path plus the id looked up for
                // the current category.
                var url = UrlUtama + CT.LIST_CAT_PATH + categoryId;

                // With auto-init turned off, the browser does not start its driver by itself;
                // StartScrape handles that when the run begins.
                ObsalinBrowserConfig cfg = new()
                {
                    IsDefaultImageDetection = true,
                    SessionFolder = path,
                    OpeningUrl = url,
                    AutoInitBrowser = false,
                    AutoInitDriver = false,
                    AutoOpenDevTools = false,
                    IsAllowImages = this.IsLoadImages.Checked,
                    DeleteFolderBeforeStart = false,
                    IsDebug = this.IsDebug.Checked
                };

                Browser = new(cfg);
                indicator = 2;
                Browser.BrowserInitiated += OnBrowserInitiated;
                Browser.BrowserReady += OnBrowserReady;
                Browser.DriverInitiated += OnDriverInitiated;
                Browser.ResponseFiltered += OnResponseFiltered;
                indicator = 3;
                // The WebView appears only once it is added to the left panel of the split
                // container.
                this.MainContainer.Panel1.Controls.Add(Browser.WebView);

            }
            catch (Exception ex)
            {
                string stadium = $"Module = SetupBrowser, No = {indicator}, ex {ex.Message}";
                string subject = CT.Current.GlobalException;
                this.AddLog(stadium, subject, true);
            }
        }
        private async void StartScrape()
        {
            // Clears the previous run's output in both the session and the grid before the new
            // session id is assigned.
            Session.Result = "";
            this.Result.ButtonVisible();
            this.Result.ShowHide(false, this.BtnContinue);
            this.Result.ShowHide(false, this.BtnExportToExcel);
            this.Result.DataTable.Rows.Clear();
            this.ResultColumns.Clear();

            this.Session.ToolId = this.ToolId;
            this.Session.Id = ScrapingHelper.GetSessionId(this.Account);
            Session.Code = this.Account.Code.ClearSpace();
            Session.Name = Session.Code + "-" + this.Account.Name.ClearSpace();
            Session.Url = CT.WEB_URL + UrlUtama;

            DB.ConnectionMongoDb();
            AddLog(CT.Current.SessionCheck, CT.Current.PleaseWaiting, false);

            // A stored session of this tool whose Method is the reset marker asks for a reset: the
            // profile folder is deleted and that session document is replaced by the new one.
            var toolFilter = Builders<AppSession>.Filter.Eq(l => l.ToolId, this.ToolId);
            var resetFilter = Builders<AppSession>.Filter.Eq(l => l.Method, CT.SESSION_RESET);
            var resetSessionFilter = Builders<AppSession>.Filter.And(toolFilter, resetFilter);
            var session = await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS).Find(resetSessionFilter).FirstOrDefaultAsync();
            if (session != null)
            {
                AddLog(CT.Current.ResetStarting, CT.Current.PleaseWaiting, false);

                string path = $@"{App.PathSessions}\{this.Account.Code}{CT.TOOL_CODE}{this.Account.Id}{CT.TOOL_CODE}";

                if (Directory.Exists(path))
                {
                    AddLog(CT.Current.ResetCache, CT.Current.PleaseWaiting, false);
                    Directory.Delete(path, true);
                    AddLog(CT.Current.ResetCache, CT.Current.ResetDone, false);
                }

                await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS)
                .FindOneAndDeleteAsync(filter: Builders<AppSession>.Filter.Eq(l => l.Id, session.Id));
                // The new session document is inserted in both branches, so the later
                // UpdateOneAsync calls by Session.Id have a document to match.
                await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS).InsertOneAsync(Session);

                AddLog(CT.Current.ResetStarting, CT.Current.ResetDone, false);
            }
            else
            {
                await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS).InsertOneAsync(Session);
            }

            AddLog(CT.Current.StartStarting, CT.RUNNING, false);
            // A one-second pause between the session write and the driver creation.
            await Task.Delay(TimeSpan.FromSeconds(1));

            // These flags must be set before the driver is created, because
            // ChromeDriverFactoryOptions is built from the session, and the later branch checks
            // them.
            Session.IsCompleted = false;
            Session.IsProcessing = true;
            var options = new ChromeDriverFactoryOptions(Session);
            WebView2DevToolsContext context = await ChromeDriverFactory.CreateAsync(options);
            // Removing the handler before adding it keeps SetupPlaywright subscribed exactly once,
            // even when StartScrape runs several times.
            WebView2DevToolsContext.SetupPlaywright -= Helper.SetupPlaywright;
            WebView2DevToolsContext.SetupPlaywright += Helper.SetupPlaywright;
            WebView2DevToolsContext driver = await WebView2DevToolsContext.ConnectAsync(this.Browser.WebView, options: context.Options);
            Driver = driver;

            // Closing the driver window ends the whole app: the session whose ToolId and Name
            // match is deleted first, then Application.Exit runs.
            driver.CloseByUser += async delegate
            {
                await DB.ConnectionMongoDbAsync();
                AddLog(CT.Current.DriverDisconnected, CT.Current.DriverClosedByUser, true);
                AddLog(CT.Current.GlobalCanceled, CT.Current.TryingRefresh, true);
                AddLog(CT.Current.DeletingProccess, CT.Current.TryingRefresh, false);
                await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS)
                .FindOneAndDeleteAsync(filter: Builders<AppSession>.Filter.Eq(l => l.ToolId, this.ToolId) & Builders<AppSession>.Filter.Eq(l => l.Name, Session.Name));
                AddLog(CT.Current.DeletingProccess, CT.Current.DeletingDone, false);
                Application.Exit();
            };

            Session.TargetLimit = LimitResults.Text.ToInt();
            // A limit of 0 (for example from empty text) falls back to the default limit.
            if (Session.TargetLimit == 0) Session.TargetLimit = CT.DEFAULT_LIMIT;

            AddLog(CT.Current.Limit, Session.TargetLimit.ToString(), false);
            AddLog(CT.Current.Category, Session.Category, false);
            Session.UpdateEntity(this.FrmMenu);
            Session.CategoryId = GetCategoryId(Session.Category);
            AddLog(CT.Current.CategoryId, Session.CategoryId, false);

            if (Session.IsProcessing && Session.IsCompleted == false)
            {
                // Stores the next subject and method so a saved session records where scraping
                // goes next; both are written to the session document just below.
                Session.SubjectNext = $"ProductId{CT.TOOL_CODE}";
                Session.MethodNext = ScrapeMethod.SCRAPE_SHOW;
                Session.IsDebug = this.IsDebug.Checked;

                if (Session.IsDebug)
                {
                    this.AddLog(Session.DebugTitle, Session.DebugMessage, Session.IsDebug);
                }

                await DB.ConnectionMongoDbAsync();
                await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS).UpdateOneAsync(
                    Builders<AppSession>.Filter.Eq(l => l.Id, Session.Id),
                    Builders<AppSession>.Update
                    .Set(u => u.SubjectNext, Session.SubjectNext)
                    .Set(u => u.MethodNext, Session.MethodNext));

                await this.SetDataList();

                // With AutoInitDriver false, as SetupBrowser configures it, the driver is
                // downloaded and started here; StartDriverAsync is not awaited.
                if (Browser.Cfg.AutoInitDriver == false)
                {
                    AddLog(CT.Current.VersionOf + " " + driver.Options.DriverName, CT.Current.PleaseWaiting, false);

                    await driver.Google.DownloadDriverAsync();
                    driver.Google.StartDriverAsync();
                }
                else
                {
                    var versi = await driver.Google.GetVersion();
                    AddLog($"{CT.Current.VersionOf} {Session.DriverName}", versi, Session.IsDebug);
                }

                var result = await driver.Google.IsVersionSuitable(driver);
                // The run goes on only when the suitable version reported for the driver equals
                // the browser's version; otherwise a wrong-driver message is logged and the entity
                // is refreshed.
                if (result == driver.BrowserVersion)
                {
                    AddLog(CT.Current.OpenMonitor, CT.Current.PleaseWaiting, false);
                    await driver.Google.LoadDevToolCDPAsync($"https://www.autoscout24.be/fr/lst?acceptancewarranty_from=0&pricetype=1&vehicletypedetailed=1&ComputeTig=1&&page=1", 1);

                    if (Browser.WebView.CoreWebView2 != null)
                    {
                        // Fetch.enable is sent only when the requestPaused event is not already
                        // reported as available.
                        if (Browser.WebView.CoreWebView2.IsDevToolsProtocolEventAvailable("Fetch.requestPaused"))
                        {
                            ;
                        }
                        else await Browser.WebView.CoreWebView2.CallDevToolsProtocolMethodAsync("Fetch.enable", "{}");

                        // Each handler is removed before it is added, so repeated runs do not
                        // attach duplicates.
                        Browser.WebView.CoreWebView2.DevToolsProtocolEventReceived -= CoreWebView2_DevToolsProtocolEventReceived;
                        Browser.WebView.CoreWebView2.DevToolsProtocolEventReceived += CoreWebView2_DevToolsProtocolEventReceived;
                        // Request interception is limited to HTTPS document and fetch requests.
                        Browser.WebView.CoreWebView2.AddWebResourceRequestedFilter("https://*", CoreWebView2WebResourceContext.Document);
                        Browser.WebView.CoreWebView2.AddWebResourceRequestedFilter("https://*", CoreWebView2WebResourceContext.Fetch);
                        Browser.WebView.CoreWebView2.WebResourceRequested -= CoreWebView2_WebResourceRequested;
                        Browser.WebView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                    }
                    Session.IsProcessing = true;

                    AddLog(CT.Current.PleaseWaiting, CT.Current.PleaseWaiting, Session.IsDebug);
                }
                else
                {
                    AddLog($"{Session.Method} : {CT.Current.WrongDriver}", $"{CT.Current.OpenProgressibleDriver} {Session.DriverVersion}", Session.IsDebug);
                    Session.UpdateEntity(this.FrmMenu);
                }

                // The indicator resets only when the processing branch ran.
                this.Waiting.Value = 0;
            }
            async void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
            {
                // Only requests to the site's aggregations API endpoint are acted on; all other
                // intercepted requests pass without handling here.
                if (e.Request.Uri.Contains("https://www.autoscout24.be/cms-service/api/v1/aggregations?instance="))
                {
                    try
                    {
                        // Errors from the DevTools call or from JSON parsing are caught and logged
                        // as a global exception instead of escaping the async void handler.
                        string response = await Browser.WebView.CoreWebView2.CallDevToolsProtocolMethodAsync("Fetch.takeResponseBodyForInterceptionAsStream", "{\"interceptionId\": \"" + e.ResourceContext.ToString() + "\"}");
                        dynamic json = JsonConvert.DeserializeObject(response);
                    }
                    catch (Exception ex)
                    {
                        AddLog($"Module = WebResourceRequested, ex {ex.Message}", CT.Current.GlobalException, true);
                    }
                }
            }
            async void CoreWebView2_DevToolsProtocolEventReceived(object sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
            {
                var parameters = e.ParameterObjectAsJson;
                // Once Fetch is enabled, each request stays paused until it is continued, so this
                // resumes every paused request by its requestId to keep pages loading.
                if (e.EventName == "Fetch.requestPaused")
                    await Browser.WebView.CoreWebView2.CallDevToolsProtocolMethodAsync("Fetch.continueRequest", "{\"requestId\": \"" + (string)JsonConvert.DeserializeObject<dynamic>(parameters).requestId + "\"}");
            }
        }
        private void StopScrape()
        {
            // Invoke runs the stop routine on the UI thread and waits for it, which lets
            // StopScrape be called from other threads.
            Invoke((Action)StopScrapeOnUiThread);
        }
        /// <summary>
        /// Saves only when a positive target limit is set. With SaveData false (the 30-second timer
        /// path) the call returns early if the last save finished within 3 seconds; for example, a
        /// save 2 seconds after the previous one is skipped and one 4 seconds after goes through.
        /// With SaveData true the timer is paused, the grid data is rebuilt first, and identity
        /// fields are written as well.
        /// </summary>
        public async void SaveSession(bool SaveData = false)
        {
            try
            {
                if (Session.TargetLimit > 0)
                {
                    if (SaveData)
                    {
                        timerSaveSetting.Stop();
                        if (this.ResultColumns.Count > 0) Result.ListData.ToDataTable(this.ResultColumns, this.Result.DataTable);
                    }
                    else if (DateTime.Now <= LastUpdateSession.AddSeconds(3)) return;

                    // Opened synchronously; the update below replaces the stored progress fields
                    // of the document matching Session.Id, and the timer restarts only after it
                    // succeeds.
                    DB.ConnectionMongoDb();
                    if (SaveData)
                    {
                        await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS).UpdateOneAsync(
                            Builders<AppSession>.Filter.Eq(l => l.Id, Session.Id),
                            Builders<AppSession>.Update
                            .Set(u => u.Name, Session.Name)
                            .Set(u => u.Code, Session.Code)
                            .Set(u => u.UpdatedByName, Session.UpdatedByName)
                            .Set(u => u.UpdatedDate, DateTime.Now));
                    }
                    await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS).UpdateOneAsync(
                        Builders<AppSession>.Filter.Eq(l => l.Id, Session.Id),
                        Builders<AppSession>.Update
                        .Set(u => u.ListData, Session.ListData)
                        .Set(u => u.Subject, Session.Subject)
                        .Set(u => u.SubjectimgLinks, Session.SubjectimgLinks)
                        .Set(u => u.SubjectNext, Session.SubjectNext)
                        .Set(u => u.SubjectNote1, Session.SubjectNote1)
                        .Set(u => u.SubjectNote2, Session.SubjectNote2)
                        .Set(u => u.SubjectNote3, Session.SubjectNote3)
                        .Set(u => u.SubjectTmpData, Session.SubjectTmpData)
                        .Set(u => u.SubjectTitle, Session.SubjectTitle)
                        .Set(u => u.Method, Session.Method)
                        .Set(u => u.MethodNext, Session.MethodNext)
                        .Set(u => u.UpdatedByName, Session.UpdatedByName)
                        .Set(u => u.UpdatedDate, DateTime.Now)
                        .Set(u => u.Category, Session.Category)
                        .Set(u => u.CategoryId, Session.CategoryId)
                        .Set(u => u.Result, Session.Result));

                    if (IsDebug.Checked)
                    {
                        this.AddLog(Session.DebugTitle, Session.DebugMessage, Session.IsDebug);
                    }
                    LastUpdateSession = DateTime.Now;
                    timerSaveSetting.Start();
                }
                else
                {
                    AddLog(Session.DebugTitle, "TARGET NOT SET OR STILL 0", Session.IsDebug);
                }
            }
            catch (Exception ex)
            {
                string stadium = $"{Session.Method}, ex {ex.Message}";
                string subject = CT.Current.SessionSaveFail;
                this.AddLog(stadium, subject, true);
            }
        }
        public async void SaveToTelleRex()
        {
            try
            {
                // Writes products only for a completed session whose subject does not mark a
                // closed driver, so the 3-second timer does nothing during a run.
                if (Session.IsCompleted && Session.Subject != CT.DRIVER_CLOSED)
                {
                    DB.ConnectionMongoDb();
                    AddLog(CT.Current.DatabaseConnecting, CT.Current.DatabaseConnecting, false);

                    var dataList = Result.ListData;
                    // Items are copied into a separate list before the upsert loop.
                    List<MongoProductList> listProduct = new();
                    foreach (var item in dataList)
                    {
                        listProduct.Add(item);
                    }

                    AddLog("CurrentCount", Result.GetCurrentCount(), this.IsDebug.Checked);

                    foreach (var item in dataList)
                    {
                        AddLog("DataList", item.Data, this.IsDebug.Checked);
                    }

                    // Upserts by Subject: with no product_list document for that subject a new one
                    // is inserted, otherwise the first match is replaced by Id with the
                    // Mapster-mapped product.
                    foreach (var product in listProduct)
                    {
                        var result = await DB.db.GetCollection<ProductList>("product_list").Find(new BsonDocument("Subject", product.Subject)).ToListAsync();

                        if (result == null || result.Count == 0)
                            await DB.db.GetCollection<ProductList>("product_list").InsertOneAsync(product.Adapt<ProductList>());
                        else
                        {
                            var id = result.FirstOrDefault().Id;
                            await DB.db.GetCollection<ProductList>("product_list").ReplaceOneAsync(l => l.Id == id, product.Adapt<ProductList>());
                        }
                    }
                    AddLog(CT.Current.DatabaseConnecting, CT.Current.DatabaseConnecting, Session.IsDebug);
                }
            }
            catch (Exception ex)
            {
                string stadium = $"Session = SaveToDb, Subject = {Session.Subject}, Method = {Session.Method}, ex {ex.Message}";
                string subject = CT.Current.SessionSaveFail;
                AddLog(stadium, subject, true);
            }
        }
        /// <summary>
        /// Rebuilds the saved-list tree from every stored session of this tool whose Category
        /// matches Session.Category; with no match the tree is left empty.
        /// </summary>
        public async Task SetDataList()
        {
            this.SaveToList.Nodes.Clear();
            List<UITreeNode> uITreeNodes = [];

            DB.ConnectionMongoDb();
            var list = await DB.db.GetCollection<AppSession>(CT.TABLE_SESSIONS).Find(Builders<AppSession>.Filter.Eq<int>(l => l.ToolId, Session.ToolId)).ToListAsync();
            var sessions = list.ToDataTable();
            var rows = (from DataRow row in sessions.Rows
                        where row["Category"].ToStr() == Session.Category
                        select row).ToList();
            var categorySessions = rows.Count > 0 ? rows.CopyToDataTable() : null;

            if (categorySessions != null)
            {
                // The first pass makes one top-level node per ListName value, so sessions can then
                // be nested under the list they belong to.
                foreach (DataRow item in categorySessions.Rows)
                {
                    var n = new UITreeNode(item["ListName"].ToStr());

                    if (uITreeNodes.Contains(n) == false) uITreeNodes.Add(n);
                }

                foreach (DataRow item in categorySessions.Rows)
                {
                    // Each session node shows the session name and keeps its document _id in Tag.
                    var n = new UITreeNode(item["Name"].ToStr())
                    {
                        Tag = item["_id"].ToStr()
                    };

                    // Sessions without a list name appear at the top level; the rest are added as
                    // children of the node whose text equals their ListName.
                    if (item["ListName"].ToStr() == string.Empty)
                    {
                        if (uITreeNodes.Contains(n) == false) uITreeNodes.Add(n);
                    }
                    else
                    {
                        foreach (var item2 in uITreeNodes)
                        {
                            if (item2.Text == item["ListName"].ToStr())
                            {
                                if (item2.Nodes == null) item2.Nodes = new UITreeNodeCollection();

                                if (item2.Nodes.Contains(n) == false) item2.Nodes.Add(n);
                            }
                        }
                    }
                }
                SaveToList.Nodes.AddRange(uITreeNodes);
            }
        }
        /// <summary>
        /// The order matters: Log must exist before Result, which takes it as an argument; Session
        /// must exist before SetupBrowser, which reads its category; and the timers are wired last,
        /// once Session and Result exist for their handlers.
        /// </summary>
        public async void Start()
        {
            Log = new AxLog(this.rtbLogs, this.AddLog, this.UpdateWaiting);
            Result = new AxScrape(this.dgvResult, this.Log, this.BtnExportToExcel, this.BtnContinue);
            Result.OpenUrl += OnResultOpenUrl;
            Result.DataTable.Rows.Clear();

            this.Session = new AppSession();
            this.Session.ToolId = this.ToolId;
            this.Session.IsCompleted = false;
            this.Session.Category = this.Category.Text;
            this.Session.TargetLimit = LimitResults.Text.ToInt();

            this.SaveToList.Nodes.Clear();
            UIComboTreeViewExt.OutTextFormat = UIComboTreeViewExt.OutTextNodes;
            // Subscribed here, so category changes made before Start do not reach the session.
            Category.SelectedIndexChanged += Category_SelectedIndexChanged;

            // Missing values get defaults: a zero limit becomes the default limit and an empty
            // category becomes the all-categories value.
            if (Session.TargetLimit == 0) Session.TargetLimit = CT.DEFAULT_LIMIT;
            if (string.IsNullOrEmpty(Session.Category)) Session.Category = CT.CATEGORY_ALL;

            this.SetupBrowser();

            Session.Method = "loading...";
            // The 30-second timer is only wired here; SaveSession starts it after its first
            // completed save.
            timerSaveSetting.Elapsed += (s, e) => SaveSession();
            timerSaveToDb.Elapsed += OnTimerSaveToDb;
            timerSaveToDb.Start();
        }
        public void Stop()
        {
            // Session must be non-null, so Stop needs Start to have run; the other members use
            // null checks because they may not exist yet.
            Session.IsProcessing = false;
            timerSaveSetting.Stop();
            timerSaveToDb.Stop();
            this.Log?.Stop();
            this.Result?.Stop();
            // DisposeAsync is started but not awaited before the browser is disposed.
            this.Driver?.DisposeAsync();
            this.Browser?.DisposeBrowser();
        }
        public void ResetCount()
        {
            CountNewMessage = 0;
        }
    }
}
