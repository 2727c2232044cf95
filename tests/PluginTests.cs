/*
 * Runs a plug-in form end to end against MongoDB. The constructor empties the sessions and
 * product_list collections, builds the plug-in for a host menu form, shows it and blocks until
 * Start completes. Tests reach the form's private controls and fields by name through Get, then
 * drive them with clicks, key presses or dialog answers. Until pumps messages while polling, until
 * the stored session document, the web view, the product list or the logs reach the expected
 * state. Parallel test runs are turned off at assembly level, since every test shares one database
 * and one session folder tree.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MongoDB.Bson;
using MongoDB.Driver;
using MiniExcelLibs;
using Obsalin;
using Obsalin.Models;
using Obsalin.Services;
using Obsalin.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A bare host menu form whose only member carries the Account handed to the plug-in.
/// </summary>
public class FrmMenu : Form
{
    public Account Account { get; set; }
}

/// <summary>Each test loads the plug-in as a host does and works its form, with the MongoDB stand-in behind it.</summary>
public class PluginTests : IDisposable
{
    readonly Account account = new() { Code = "T1", Id = "7", Name = "Tester", Role = CT.ROLE_ADMIN };
    readonly AppPlugin plugin;
    readonly FrmAutoscout24Lu form;
    readonly IMongoCollection<BsonDocument> sessions;

    public PluginTests()
    {
        // The context is installed before the plug-in is built, so continuations started during
        // construction and Start are posted to this thread.
        UseFormContext();
        DB.ConnectionMongoDb();
        sessions = DB.db.GetCollection<BsonDocument>(CT.TABLE_SESSIONS);
        // Emptying both collections gives each test a blank database, so Stored and the product
        // checks see only what that test wrote.
        sessions.DeleteMany(new BsonDocument());
        DB.db.GetCollection<BsonDocument>("product_list").DeleteMany(new BsonDocument());
        plugin = new AppPlugin(account, new FrmMenu { Account = account });
        form = plugin.FrmPlugin;
        plugin.PluginForm().Show();
        // Wait blocks, so no test body begins before Start has finished.
        plugin.Start().Wait();
    }

    /// <summary>
    /// The form's handlers then run on the form's own thread, as in the host; under the runner's context
    /// they would wait on the test after it returned.
    /// </summary>
    static void UseFormContext() => SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

    /// <summary>
    /// Disposing the plug-in's container form also disposes the form under test, which sits among
    /// its controls.
    /// </summary>
    public void Dispose() => plugin.PluginForm().Dispose();

    /// <summary>
    /// Looks a field up by name whether it is public or not, then casts it. An unknown name leaves
    /// GetField null and throws NullReferenceException, and a wrong type throws
    /// InvalidCastException.
    /// </summary>
    T Get<T>(string name) => (T)typeof(FrmAutoscout24Lu).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(form);
    AppSession Session => Get<AppSession>("Session");
    string Logs => Get<RichTextBox>("rtbLogs").Text;

    /// <summary>
    /// Checks the condition, then sleeps 10 ms and calls Application.DoEvents, so timers, posted
    /// continuations and dialogs on this thread keep running while the test waits. It throws
    /// TimeoutException once 20 seconds pass with the condition still false.
    /// </summary>
    static void Until(Func<bool> condition)
    {
        for (var end = DateTime.Now.AddSeconds(20); !condition(); Thread.Sleep(10))
        {
            if (DateTime.Now > end) throw new TimeoutException();
            Application.DoEvents();
        }
    }

    [Fact]
    public void HostLoadsThePlugin()
    {
        // Only the start and end of the name are fixed: the account code "T1" and the id "7".
        Assert.StartsWith("T1", plugin.Name());
        Assert.EndsWith("7", plugin.Name());
        Assert.Contains(form, plugin.PluginForm().Controls.Cast<Control>());
        Assert.Equal(CT.CATEGORY_ALL, Session.Category);
        Assert.Equal(CT.DEFAULT_LIMIT, Session.TargetLimit);
        // Setting a nonzero count first shows that ResetCount cleared it, rather than it having
        // been zero all along.
        form.CountNewMessage = 3;
        plugin.ResetCount();
        Assert.Equal(0, form.CountNewMessage);
    }

    /// <summary>
    /// With Code "T1" and Id "7" this is PathSessions + "T1" + TOOL_CODE + "7" + TOOL_CODE.
    /// </summary>
    string SessionFolder => $"{App.PathSessions}{account.Code}{CT.TOOL_CODE}{account.Id}{CT.TOOL_CODE}";
    /// <summary>
    /// Returns null until a document with the current session's id has been saved.
    /// </summary>
    BsonDocument Stored() => sessions.Find(new BsonDocument("_id", Session.Id)).FirstOrDefault();

    /// <summary>
    /// Calls the protected OnKeyDown directly, so KeyDown handlers run as for a real Enter key,
    /// with no focus or window message needed.
    /// </summary>
    void PressEnter(Control control) =>
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(Keys.Enter) });

    [Fact]
    public void EnterInTheLimitBoxStartsARun()
    {
        UseFormContext();
        // A leftover reset session with this tool id and a cookies file are planted, so the test
        // can check that starting a run deletes both.
        sessions.InsertOne(new BsonDocument { { "_id", "old" }, { "ToolId", form.ToolId }, { "Method", CT.SESSION_RESET } });
        Directory.CreateDirectory(SessionFolder);
        File.WriteAllText(Path.Combine(SessionFolder, "cookies"), "");
        Get<TextBox>("LimitResults").Text = "5";
        PressEnter(Get<TextBox>("LimitResults"));
        UntilRunning();
        var stored = Stored();
        Assert.Equal(form.ToolId, stored["ToolId"].AsInt32);
        Assert.Equal(CT.CATEGORY_ALL, stored["Category"].AsString);
        Assert.Equal(5, stored["TargetLimit"].AsInt32);
        Assert.Null(sessions.Find(new BsonDocument("_id", "old")).FirstOrDefault());
        Assert.False(File.Exists(Path.Combine(SessionFolder, "cookies")));
        Assert.StartsWith("https://www.autoscout24.be/fr/lst?", View.Source.ToString());
        Assert.Contains($"{CT.Current.Limit} : 5", Logs);
        Assert.Equal("", Session.CategoryId);
        // With Fetch enabled, a result's link that is double-clicked still loads in the view.
        Get<TabControl>("Tab1").SelectedIndex = 1;
        Get<AxScrape>("Result").DataTable.Rows.Add("BMW 320d", "https://www.autoscout24.lu/angebote/1");
        // Column 1, row 0 is the link cell of the row just added.
        typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<DataGridView>("dgvResult"), new object[] { new DataGridViewCellEventArgs(1, 0) });
        Until(() => View.Source.ToString() == "https://www.autoscout24.lu/angebote/1");
    }

    /// <summary>Answers the next modal dialog, once it shows, by clicking the button with that text.</summary>
    static void Answer(string button, Action<Form> before = null)
    {
        // A WinForms timer ticks on the UI thread, inside the modal dialog's own message loop. It
        // finds the first open modal form, disposes itself so it answers only once, runs before,
        // then clicks the button with matching text. First throws if no button matches. Callers
        // must arm it before the action that opens the dialog, because that action blocks until
        // the dialog closes.
        var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
        timer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialog == null) return;
            timer.Dispose();
            before?.Invoke(dialog);
            dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        };
    }

    [Fact]
    public void ClearCacheRemovesTheSessionFolders()
    {
        UseFormContext();
        Directory.CreateDirectory(SessionFolder);
        var verifier = Path.Combine(App.PathApp, "Obsalin", "Public-Verifier", "User");
        Directory.CreateDirectory(verifier);
        File.WriteAllText(Path.Combine(verifier, "state"), "");
        Directory.CreateDirectory(Path.Combine(verifier, "Default"));
        Answer("Yes");
        Get<ToolStripMenuItem>("MnClearCache").PerformClick();
        // The verifier folder is awaited first, and only then are the session folders checked.
        Until(() => !Directory.Exists(verifier));
        Assert.Empty(Directory.GetDirectories(App.PathSessions));
    }

    /// <summary>
    /// Null while no WebView2 sits in the left panel; SingleOrDefault throws if more than one does.
    /// </summary>
    Microsoft.Web.WebView2.WinForms.WebView2 View => Get<SplitContainer>("MainContainer").Panel1.Controls.OfType<Microsoft.Web.WebView2.WinForms.WebView2>().SingleOrDefault();

    /// <summary>Until the run has stored its next step and sent the view to the list page with Fetch enabled.</summary>
    void UntilRunning() => Until(() => Stored()?.GetValue("MethodNext", null) == "SCRAPE_SHOW" && View.CoreWebView2?.IsDevToolsProtocolEventAvailable("Fetch.requestPaused") == true);

    /// <summary>
    /// Blocks until the stored next step and the view's Fetch support both show that the run has
    /// started.
    /// </summary>
    void StartRun()
    {
        Get<Button>("BtnProses").PerformClick();
        UntilRunning();
    }

    [Fact]
    public void ProcessButtonAgainStopsTheRun()
    {
        UseFormContext();
        Get<ComboBox>("Category").SelectedItem = "Kupe";
        StartRun();
        // A short interval makes the timer's later save appear well within Until's 20 seconds.
        Get<System.Timers.Timer>("timerSaveSetting").Interval = 100;
        Get<Button>("BtnProses").PerformClick();
        // The BsonValue is compared with a string through the driver's implicit conversion; this
        // value appearing shows the stop saved the session.
        Until(() => Stored()["CategoryId"] == "3");
        Assert.True(Session.IsCompleted);
        Assert.False(Session.IsProcessing);
        Assert.Equal("Tester", Stored()["UpdatedByName"].AsString);
        Assert.True(Get<Button>("BtnContinue").Visible);
        // From then on the settings timer saves the session.
        Session.Subject = "car-2";
        Until(() => Stored()["Subject"] == "car-2");
    }

    [Fact]
    public void SessionListsShowTheStoredSessionsUnderTheirListNames()
    {
        UseFormContext();
        // Builds session documents with this form's tool id that differ only in name, category and
        // list name.
        BsonDocument Doc(string id, string name, string category, string list) =>
            new() { { "_id", id }, { "ToolId", form.ToolId }, { "Name", name }, { "Category", category }, { "ListName", list } };
        sessions.InsertMany(new[] { Doc("a", "T1-Tester", CT.CATEGORY_ALL, "Favorit"), Doc("b", "T1-Other", CT.CATEGORY_ALL, ""), Doc("c", "T1-Kupe", "Kupe", "") });
        var tree = Get<Sunny.UI.UIComboTreeView>("SaveToList");
        Get<Button>("BtnRefreshList").PerformClick();
        Until(() => tree.Nodes.Count > 0);
        // Under the all category the order is asserted exactly: "Favorit", then an empty-named
        // node, then "T1-Other". The Kupe session is left out.
        Assert.Equal(new[] { "Favorit", "", "T1-Other" }, tree.Nodes.Select(n => n.Text));
        // Session "a" is the only child of its list node, and the child's Tag is the session id.
        Assert.Equal("a", tree.Nodes[0].Nodes.Single().Tag);
        Get<ComboBox>("Category").SelectedItem = "Kupe";
        Until(() => tree.Nodes.Any(n => n.Text == "T1-Kupe"));
        Assert.DoesNotContain(tree.Nodes, n => n.Text == "Favorit" || n.Text == "T1-Other");
    }

    [Fact]
    public void AddListNamesTheListAndRefusesAnEmptyName()
    {
        UseFormContext();
        StartRun();
        string refused = null;
        // The first dialog is confirmed with no name. The label's refusal text is captured, then
        // Batal closes the dialog.
        Answer("Batal", dialog =>
        {
            dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            refused = dialog.Controls.OfType<Label>().Single().Text;
        });
        Get<Button>("BtnAddList").PerformClick();
        Until(() => refused != null);
        Assert.Equal(CT.Current.CategoryNameMustEmpty, refused);
        Answer("OK", dialog => dialog.Controls.OfType<TextBox>().Single().Text = "Favorit");
        Get<Button>("BtnAddList").PerformClick();
        Until(() => Stored()["ListName"] == "Favorit");
        Until(() => Get<Sunny.UI.UIComboTreeView>("SaveToList").Nodes.Any(n => n.Text == "Favorit"));
    }

    [Fact]
    public void ExportWritesTheResultRows()
    {
        UseFormContext();
        Get<TabControl>("Tab1").SelectedIndex = 1;
        Get<AxScrape>("Result").DataTable.Rows.Add("BMW 320d", "https://www.autoscout24.lu/angebote/1");
        Get<Button>("BtnExportToExcel").PerformClick();
        // Single requires exactly one workbook in that folder, so a workbook left from an earlier
        // run fails the test.
        var file = Directory.GetFiles(Path.Combine(App.PathApp, "Obsalin"), "*.xlsx").Single();
        // The header row becomes the dynamic row's property names, so Subject reads that column.
        dynamic row = MiniExcel.Query(file, useHeaderRow: true).Single();
        Assert.Equal("BMW 320d", (string)row.Subject);
        Assert.Contains(file, Logs);
    }

    [Fact]
    public void SaveToTelleRexInsertsAProductThenReplacesItBySubject()
    {
        UseFormContext();
        var products = DB.db.GetCollection<ProductList>("product_list");
        var listData = Get<AxScrape>("Result").ListData;
        listData.Add(new MongoProductList { Subject = "car-1", Data = "first" });
        // Once the session is completed, the database timer uploads the products every three seconds.
        Session.IsCompleted = true;
        Until(() => products.Find(p => true).ToList().Count == 1);
        // The first upload's id is kept, to show that the second upload replaces the document with
        // that Subject instead of adding another.
        var id = products.Find(p => true).Single().Id;
        listData[0].Data = "second";
        Until(() => products.Find(p => true).Single().Data == "second");
        Assert.Equal(id, products.Find(p => true).Single().Id);
    }

    [Fact]
    public void LimitThatIsNotANumberFallsBackToTheDefault()
    {
        UseFormContext();
        Get<TextBox>("LimitResults").Text = "abc";
        StartRun();
        Assert.Contains($"{CT.Current.Limit} : {CT.DEFAULT_LIMIT}", Logs);
    }

    [Fact]
    public void SaveSessionWithNoTargetLimitLogsInsteadOfSaving()
    {
        UseFormContext();
        // A zero limit is the case SaveSession refuses; the check then looks for its log line.
        Session.TargetLimit = 0;
        form.SaveSession();
        Assert.Contains("TARGET NOT SET OR STILL 0", Logs);
    }
}
