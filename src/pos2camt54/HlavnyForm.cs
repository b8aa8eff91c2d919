/*
 * Builds the main window: a top row with three buttons, a logo and an exit button, a monospace
 * tree view filling the middle, and a status strip at the bottom. Button clicks and file drops are
 * passed straight to static handlers in HlavnyProgram. The form itself only filters drag-enter
 * events and keeps track of its screen position. The window position is read from ProgramSettings
 * in the constructor and written back to the same settings object when the form closes.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;
using static System.Windows.Forms.AnchorStyles;

namespace pos2camt54
{
	public class HlavnyForm : Form
	{

		private TableLayoutPanel panel;
		public TreeView datatable;
		private Button btn_otvor, btn_config, btn_koniec;
		/// <summary>
		/// Starts disabled in the constructor; because the field is public, it can be enabled from
		/// outside the form once there is data to export.
		/// </summary>
		public Button btn_export;
		public StatusStrip st;
		public ToolStripStatusLabel st_text;
		private ProgramSettings settings;
		private readonly LogFile log;

		public HlavnyForm(Assembly exe, ProgramSettings settingsp, LogFile logp)
		{
			// Drag and drop needs AllowDrop. DragEnter decides whether a drop is accepted, and
			// HlavnyProgram.DragDrop handles the drop itself.
			AllowDrop = true;
			DragEnter += new DragEventHandler(HlavnyForm_DragEnter);
			DragDrop += HlavnyProgram.DragDrop;

			Name = "hlavne_okno";
			Text = HlavnyProgram.AppVersion;
			Width = 800;
			Height = 600;
			WindowState = FormWindowState.Normal;
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.Fixed3D;
			// The resource name must match the embedded resource exactly, or no stream is found
			// and the icon cannot be created.
			Icon = new Icon(exe.GetManifestResourceStream("pos2camt54.logoQ.ico"));
			FormClosing += new FormClosingEventHandler(HlavnyForm_FormClosing);

			btn_otvor = new Button();
			btn_otvor.Text = "Otvoriť súbor";
			btn_otvor.AutoSize = true;
			btn_otvor.Dock = DockStyle.Fill;
			btn_otvor.Click += HlavnyProgram.Btn_Otvor_Click;

			btn_export = new Button();
			btn_export.Text = "Exportovať data";
			btn_export.Enabled = false;
			btn_export.AutoSize = true;
			btn_export.Dock = DockStyle.Fill;
			btn_export.Click += HlavnyProgram.Btn_Export_Click;

			btn_config = new Button();
			btn_config.Text = "Nastavenia programu";
			btn_config.AutoSize = true;
			btn_config.Dock = DockStyle.Fill;
			btn_config.Click += HlavnyProgram.Btn_Config_Click;

			PictureBox ppbox = new PictureBox();
			ppbox.Image = Image.FromStream(exe.GetManifestResourceStream("pos2camt54.logo60.png"));
			ppbox.Dock = DockStyle.Fill;
			// Clicking the logo opens the default mail client through a mailto link and shows a
			// wait cursor meanwhile.
			ppbox.Click += (sender, e) =>
			{
				// change cursor
				this.Cursor = Cursors.WaitCursor;
				System.Timers.Timer aTimer = new System.Timers.Timer(3000);
				// With AutoReset off the timer fires only once, restoring the normal cursor three
				// seconds after the click.
				aTimer.AutoReset = false;
				aTimer.Elapsed += (senderE, eE) =>
				{
					this.Cursor = Cursors.Default;
				};
				aTimer.Enabled = true;
				// start your email application
				System.Diagnostics.Process.Start("mailto:cardacceptance@bank.example");
			};

			btn_koniec = new Button();
			btn_koniec.Text = "Koniec";
			btn_koniec.AutoSize = true;
			btn_koniec.Dock = DockStyle.Right;
			btn_koniec.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			btn_koniec.Click += HlavnyProgram.Btn_Koniec_Click;

			panel = new TableLayoutPanel();
			// Layout is suspended while the controls and column styles are added, then resumed
			// once after everything is in place.
			panel.SuspendLayout();
			panel.Width = ClientSize.Width;
			panel.Height = 60;
			panel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			panel.ColumnCount = 5;
			panel.RowCount = 1;
			panel.Controls.Add(btn_otvor);
			panel.Controls.Add(btn_export);
			panel.Controls.Add(btn_config);
			panel.Controls.Add(ppbox);
			panel.Controls.Add(btn_koniec);
			// Percent column styles act as relative weights. These values sum to 800, so the logo
			// column, for example, gets 310/800, about 39 percent of the row.
			int[] widths = { 120, 130, 160, 310, 80 };
			for (int i = 0; i < widths.Length; i++)
			{
				panel.ColumnStyles.Add(
					new ColumnStyle(SizeType.Percent, widths[i]));
			}
			panel.ResumeLayout(true);

			st = new StatusStrip();
			st.Dock = DockStyle.Bottom;
			st.SizingGrip = false;
			Controls.Add(st);

			st_text = new ToolStripStatusLabel("Čakám na súbor...");
			st_text.DisplayStyle = ToolStripItemDisplayStyle.Text;
			st_text.TextAlign = ContentAlignment.TopLeft;
			st_text.Overflow = ToolStripItemOverflow.Never;
			st_text.Spring = false;
			st_text.Width = 400;
			st.Items.Add(st_text);

			ToolStripStatusLabel st_author = new ToolStripStatusLabel("Vytvoril: www.vendor.example, info@vendor.example");
			st_author.DisplayStyle = ToolStripItemDisplayStyle.Text;
			st_author.ForeColor = Color.Gray;
			st_author.Anchor = AnchorStyles.Right;
			st_author.TextAlign = ContentAlignment.TopRight;
			st_author.Overflow = ToolStripItemOverflow.Never;
			st_author.Spring = true;
			st.Items.Add(st_author);

			datatable = new TreeView();
			datatable.Top = panel.Height;
			// Fills the height between the 60-pixel button row and the status strip, less a
			// further 26 pixels.
			datatable.Height = ClientSize.Height - panel.Height - st.Height - 26;
			datatable.Width = ClientSize.Width - 2;
			datatable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			datatable.BorderStyle = BorderStyle.FixedSingle;
			datatable.Font = new Font(FontFamily.GenericMonospace, 10);
			datatable.BackgroundImageLayout = ImageLayout.Center;

			Controls.Add(panel);
			Controls.Add(datatable);

			// A manual start position is needed so the Location taken from settings is used
			// instead of the system's default placement.
			StartPosition = FormStartPosition.Manual;
			Location = new Point(settingsp.WindowX, settingsp.WindowY);
			settings = settingsp;
			log = logp;
		}

		private void HlavnyForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Saves the current top-left corner so the next start opens in the same place; the
			// constructor reads these values back.
			settings.WindowX = Left;
			settings.WindowY = Top;
			settings.Save();
		}

		private void HlavnyForm_DragEnter(object sender, DragEventArgs e)
		{
			// Defaults to no effect, so anything other than a non-empty file list is refused and
			// DragDrop never fires for it.
			e.Effect = DragDropEffects.None;
			if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
			{
				System.Array data = e.Data.GetData(DataFormats.FileDrop) as System.Array;
				if (data != null && data.Length > 0)
				{
					e.Effect = DragDropEffects.Copy;
				}
			}
		}

	}

}
