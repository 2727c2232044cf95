// Stand-in for the Sunny.UI control library (not served by NuGet): each control is a thin subclass of its
// Windows Forms twin with only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sunny.UI
{
    public class UISplitContainer : SplitContainer { }
    public class UITabControl : TabControl { }
    public class UIButton : Button { }
    public class UISymbolButton : UIButton { }
    public class UICheckBox : CheckBox { }
    public class UILabel : Label { }
    public class UITextBox : TextBox { }
    public class UIComboBox : ComboBox { }
    public class UIProcessBar : ProgressBar { }
    public class UIProgressIndicator : ProgressBar { }
    public class UIContextMenuStrip : ContextMenuStrip { }

    public static class UIControlExt
    {
        public static void ShowContextMenuStrip(this Control control, ContextMenuStrip menu, int x, int y) => menu.Show(control, x, y);
    }

    public class UITreeNode
    {
        public UITreeNode(string text) => Text = text;
        public string Text { get; set; }
        public object Tag { get; set; }
        public UITreeNodeCollection Nodes { get; set; }
        public override bool Equals(object obj) => obj is UITreeNode n && n.Text == Text && Equals(n.Tag, Tag);
        public override int GetHashCode() => (Text ?? "").GetHashCode();
    }

    public class UITreeNodeCollection : List<UITreeNode> { }

    public static class UIComboTreeViewExt
    {
        /// <summary>How the combo writes a node: OutTextNodes writes the node's own text.</summary>
        public static Func<UITreeNode, string> OutTextFormat = OutTextNodes;
        public static string OutTextNodes(UITreeNode node) => node.Text;
    }

    /// <summary>A combo that lists its nodes when it drops down, each child indented under its parent.</summary>
    public class UIComboTreeView : ComboBox
    {
        public UITreeNodeCollection Nodes { get; } = new();

        protected override void OnDropDown(EventArgs e)
        {
            Items.Clear();
            foreach (var node in Nodes)
            {
                Items.Add(UIComboTreeViewExt.OutTextFormat(node));
                foreach (var child in node.Nodes ?? new()) Items.Add("    " + UIComboTreeViewExt.OutTextFormat(child));
            }
            base.OnDropDown(e);
        }
    }
}
