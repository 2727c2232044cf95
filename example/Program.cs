// The host's part, and no more: the program that loads the plug-in is not part of this project.
using System;
using System.Windows.Forms;
using Obsalin;

public class FrmMenu : Form
{
    public Account Account { get; set; }
}

public static class Program
{
    [STAThread]
    public static void Main()
    {
        var account = new Account { Code = "DEMO", Id = "1", Name = "Demo User", Role = "Admin" };
        var menu = new FrmMenu { Account = account, Text = "Menu" };
        menu.Shown += async (s, e) =>
        {
            var plugin = new AppPlugin(account, menu);
            plugin.PluginForm().Show();
            await plugin.Start();
        };
        Application.Run(menu);
    }
}
