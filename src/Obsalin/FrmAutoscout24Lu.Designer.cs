using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obsalin.Shared;
using Sunny.UI;

namespace Obsalin
{
	/// <summary>
	/// Form Auto Scout 24 YP
	/// </summary>
	public partial class FrmAutoscout24Lu : FrmWithCallBack
	{
		private RichTextBox rtbLogs;
		private DataGridView dgvResult;

		/// <summary>The category ids of the site, by the names the Category box offers.</summary>
		private static readonly Dictionary<string, string> Categories = new()
		{
			[CT.CATEGORY_ALL] = "", ["Kompak"] = "1", ["Kabriolet"] = "2", ["Kupe"] = "3", ["SUV/Off-road"] = "4",
			["Station wagon"] = "5", ["Sedan"] = "6", ["Lainnya"] = "7", ["Van"] = "12", ["Transporter"] = "13"
		};

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			MainContainer = new UISplitContainer { Size = new Size(1050, 650), SplitterDistance = 650, FixedPanel = FixedPanel.Panel2, Dock = DockStyle.Fill };
			Tab1 = new UITabControl { Dock = DockStyle.Fill };
			TabProcess = new TabPage("Proses");
			TabResult = new TabPage("Hasil");
			TabLogs = new TabPage("Log");
			LblCategory = new UILabel { Text = "Kategori", Location = new Point(10, 15), AutoSize = true };
			Category = new UIComboBox { Location = new Point(120, 12), Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
			Category.Items.AddRange(Categories.Keys.ToArray());
			Category.SelectedIndex = 0;
			LblLimitResults = new UILabel { Text = "Batas hasil", Location = new Point(10, 50), AutoSize = true };
			LimitResults = new UITextBox { Location = new Point(120, 47), Width = 220 };
			LblSaveToList = new UILabel { Text = "Daftar", Location = new Point(10, 85), AutoSize = true };
			SaveToList = new UIComboTreeView { Location = new Point(120, 82), Width = 160 };
			BtnAddList = new UISymbolButton { Text = "+", Location = new Point(285, 81), Width = 26 };
			BtnRefreshList = new UISymbolButton { Text = "↻", Location = new Point(314, 81), Width = 26 };
			LblOptions = new UILabel { Text = "Opsi", Location = new Point(10, 120), AutoSize = true };
			IsLoadImages = new UICheckBox { Text = "Muat gambar", Location = new Point(120, 117), AutoSize = true };
			IsDebug = new UICheckBox { Text = "Debug", Location = new Point(240, 117), AutoSize = true };
			BtnProses = new UIButton { Text = "Mulai / Berhenti", Location = new Point(10, 155), Width = 160 };
			BtnContinue = new UIButton { Text = "Lanjutkan", Location = new Point(180, 155), Width = 160 };
			BtnActions = new UIButton { Text = "Aksi", Location = new Point(10, 190), Width = 160 };
			BtnOtherOptions = new UIButton { Text = "Opsi lain", Location = new Point(180, 190), Width = 160 };
			LblData = new UILabel { Text = "Data", Location = new Point(10, 230), AutoSize = true };
			Waiting = new UIProgressIndicator { Location = new Point(120, 227), Width = 220 };
			Progres = new UIProcessBar { Location = new Point(10, 260), Width = 330 };
			TimerWaiting = new System.Windows.Forms.Timer(components) { Interval = 5000 };
			BtnExportToExcel = new UIButton { Text = "Ekspor ke Excel", Dock = DockStyle.Bottom };
			dgvResult = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
			rtbLogs = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
			MnActions = new UIContextMenuStrip();
			MnClearCache = new ToolStripMenuItem("Hapus cache");
			MnTest = new ToolStripMenuItem("Tes");
			MnActions.Items.AddRange(new ToolStripItem[] { MnClearCache, MnTest });

			TabProcess.Controls.AddRange(new Control[] { LblCategory, Category, LblLimitResults, LimitResults, LblSaveToList, SaveToList, BtnAddList, BtnRefreshList,
				LblOptions, IsLoadImages, IsDebug, BtnProses, BtnContinue, BtnActions, BtnOtherOptions, LblData, Waiting, Progres });
			TabResult.Controls.AddRange(new Control[] { dgvResult, BtnExportToExcel });
			TabLogs.Controls.Add(rtbLogs);
			Tab1.TabPages.AddRange(new[] { TabProcess, TabResult, TabLogs });
			MainContainer.Panel2.Controls.Add(Tab1);

			BtnProses.Click += BtnProses_Click;
			BtnContinue.Click += BtnContinue_Click;
			BtnAddList.Click += BtnAddList_Click;
			BtnRefreshList.Click += BtnRefreshList_Click;
			BtnExportToExcel.Click += BtnExportToExcel_Click;
			BtnActions.Click += BtnActions_Click;
			BtnOtherOptions.Click += BtnOtherOptions_Click;
			MnClearCache.Click += MnClearCache_Click;
			MnTest.Click += MnTest_Click;
			LimitResults.KeyDown += LimitResults_KeyDown;
			LimitResults.TextChanged += LimitResults_TextChanged;
			IsDebug.CheckedChanged += IsDebug_CheckedChanged;
			IsLoadImages.CheckedChanged += IsLoadImages_CheckedChanged;
			TimerWaiting.Tick += TimerWaiting_Tick;

			Text = "AutoScout24 LU";
			ClientSize = new Size(1050, 650);
			Controls.Add(MainContainer);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				timerSaveSetting.Dispose();
				timerSaveToDb.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>A timestamped line on the log tab; flagged lines stand out in red.</summary>
		public void AddLog(string subject, string message, bool flag)
		{
			if (InvokeRequired)
			{
				BeginInvoke((Action)(() => AddLog(subject, message, flag)));
				return;
			}
			rtbLogs.SelectionStart = rtbLogs.TextLength;
			rtbLogs.SelectionColor = flag ? Color.Red : rtbLogs.ForeColor;
			rtbLogs.AppendText($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {subject} : {message}{Environment.NewLine}");
		}

		/// <summary>Shows the waiting indicator; TimerWaiting clears it again.</summary>
		public void UpdateWaiting(int value, string text)
		{
			Waiting.Value = value;
			Waiting.Text = text;
			TimerWaiting.Enabled = true;
		}

		public void ProsesBar(int value, string text)
		{
			Progres.Value = value;
			Progres.Text = text;
		}

		private void StopScrapeOnUiThread()
		{
			Session.IsProcessing = false;
			Session.IsCompleted = true;
			SaveSession(true);
			Result.Stop();
		}

		private string GetCategoryId(string category) => Categories.TryGetValue(category ?? "", out var id) ? id : "";
	}
}
