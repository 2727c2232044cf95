using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Obsalin.Helpers;

namespace Obsalin
{
    /// <summary>
    /// What the host program calls on a plug-in
    /// </summary>
    public interface IPlugin2
    {
        string Name();
        FrmTemplate PluginForm();
        Task Start();
        void Stop();
        void ResetCount();
    }

    /// <summary>
    /// The account signed in to the host
    /// </summary>
    public class Account
    {
        public string Code { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
    }

    /// <summary>
    /// The host's frame: shows the plug-in form inside itself
    /// </summary>
    public class FrmTemplate : Form
    {
        public FrmTemplate(Account account, dynamic frmMenu, Form pluginForm)
        {
            Text = pluginForm.Text;
            ClientSize = pluginForm.ClientSize;
            pluginForm.TopLevel = false;
            pluginForm.FormBorderStyle = FormBorderStyle.None;
            pluginForm.Dock = DockStyle.Fill;
            Controls.Add(pluginForm);
            pluginForm.Show();
        }
    }

    /// <summary>
    /// Base of the plug-in forms
    /// </summary>
    public class FrmWithCallBack : Form
    {
        /// <summary>Names of the forms whose closing closes this one.</summary>
        public List<string> WantCloseForm = new();

        protected override void OnLoad(System.EventArgs e)
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => WantCloseForm.Contains(f.GetType().Name)))
                form.FormClosed += (s, a) => Close();
            base.OnLoad(e);
        }

        /// <summary>Asks for a value; an empty one is refused with requiredMessage. Null when cancelled.</summary>
        public string InputRequired(string title, string label, string value, string requiredMessage)
        {
            using var dialog = new Form { Text = title, ClientSize = new Size(340, 100), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent };
            var lblInput = new Label { Text = label, Location = new Point(10, 10), Width = 320 };
            var input = new TextBox { Text = value, Location = new Point(10, 35), Width = 320 };
            var ok = new Button { Text = "OK", Location = new Point(170, 65) };
            var cancel = new Button { Text = "Batal", Location = new Point(255, 65), DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                if (StringHelper.IsEmpty(input.Text)) { lblInput.Text = requiredMessage; lblInput.ForeColor = Color.Red; }
                else dialog.DialogResult = DialogResult.OK;
            };
            dialog.Controls.AddRange(new Control[] { lblInput, input, ok, cancel });
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            return dialog.ShowDialog(this) == DialogResult.OK ? input.Text : null;
        }
    }
}
