using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MongoDB.Bson;
using MongoDB.Driver;
using Obsalin;
using Obsalin.Services;
using Obsalin.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        DB.ConnectionMongoDb();
        sessions = DB.db.GetCollection<BsonDocument>(CT.TABLE_SESSIONS);
        sessions.DeleteMany(new BsonDocument());
        DB.db.GetCollection<BsonDocument>("product_list").DeleteMany(new BsonDocument());
        plugin = new AppPlugin(account, new FrmMenu { Account = account });
        form = plugin.FrmPlugin;
        plugin.PluginForm().Show();
        plugin.Start().Wait();
    }

    public void Dispose() => plugin.PluginForm().Dispose();

    T Get<T>(string name) => (T)typeof(FrmAutoscout24Lu).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(form);
    AppSession Session => Get<AppSession>("Session");
    string Logs => Get<RichTextBox>("rtbLogs").Text;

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
        Assert.StartsWith("T1", plugin.Name());
        Assert.EndsWith("7", plugin.Name());
        Assert.Contains(form, plugin.PluginForm().Controls.Cast<Control>());
        Assert.Equal(CT.CATEGORY_ALL, Session.Category);
        Assert.Equal(CT.DEFAULT_LIMIT, Session.TargetLimit);
        form.CountNewMessage = 3;
        plugin.ResetCount();
        Assert.Equal(0, form.CountNewMessage);
    }

    string SessionFolder => $"{App.PathSessions}{account.Code}{CT.TOOL_CODE}{account.Id}{CT.TOOL_CODE}";
    BsonDocument Stored() => sessions.Find(new BsonDocument("_id", Session.Id)).FirstOrDefault();

    void PressEnter(Control control) =>
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(Keys.Enter) });

    [Fact]
    public void EnterInTheLimitBoxStartsARun()
    {
        sessions.InsertOne(new BsonDocument { { "_id", "old" }, { "ToolId", form.ToolId }, { "Method", CT.SESSION_RESET } });
        Directory.CreateDirectory(SessionFolder);
        File.WriteAllText(Path.Combine(SessionFolder, "cookies"), "");
        Get<TextBox>("LimitResults").Text = "5";
        PressEnter(Get<TextBox>("LimitResults"));
        Until(() => Stored()?.GetValue("MethodNext", null) == "SCRAPE_SHOW");
        var stored = Stored();
        Assert.Equal(form.ToolId, stored["ToolId"].AsInt32);
        Assert.Equal(CT.CATEGORY_ALL, stored["Category"].AsString);
        Assert.Equal(5, stored["TargetLimit"].AsInt32);
        Assert.Null(sessions.Find(new BsonDocument("_id", "old")).FirstOrDefault());
        Assert.False(File.Exists(Path.Combine(SessionFolder, "cookies")));
        var view = Get<SplitContainer>("MainContainer").Panel1.Controls.OfType<Microsoft.Web.WebView2.WinForms.WebView2>().Single();
        Until(() => view.CoreWebView2.IsDevToolsProtocolEventAvailable("Fetch.requestPaused"));
        Assert.StartsWith("https://www.autoscout24.be/fr/lst?", view.Source.ToString());
        Assert.Contains($"{CT.Current.Limit} : 5", Logs);
        Assert.Contains($"{CT.Current.CategoryId} : ", Logs);
    }
}
