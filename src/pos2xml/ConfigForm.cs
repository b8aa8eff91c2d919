/*
 * Builds a fixed-size options dialog entirely in code and binds it to a ProgramSettings object
 * passed in by the caller. Control values are copied from settings when the form is shown and
 * copied back whenever it closes, whatever the close reason, so the caller sees the changes in the
 * same object it passed. Writing to the registry is left to the caller. The folder button opens a
 * folder browser that starts at the current text.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace pos2camt54
{
	/// <summary>
	/// Dialog with six inputs laid out in a three-column table, with a separator line between the
	/// general options and the format-specific ones.
	/// </summary>
	public class ConfigForm : Form
	{
		// ovladace a premenne
		private readonly FolderBrowserDialog selOutDir;
		private CheckBox i_backup_original, i_C53_join_files, i_export_empty, i_export_accinname;
		private ComboBox i_export_format;
		private readonly TextBox i_outdir_name;
		// nastavenia programu
		public ProgramSettings settings;


		/// <summary>
		/// Keeps the settings reference without copying it, lays out the labels and inputs, and
		/// hooks Shown and FormClosing. The controls stay empty until Shown fills them.
		/// </summary>
		public ConfigForm(ProgramSettings psettings)
		{
			settings = psettings;

			Width = 500;
			Height = 300;
			StartPosition = FormStartPosition.CenterParent;
			Name = "konfiguracne_okno";
			Text = "Konfigurácia programu";
			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Assembly assembly = Assembly.GetExecutingAssembly();
			// The icon must be embedded as the resource pos2camt54.logoQ.ico; the resource name
			// includes the default namespace.
			Icon = new Icon(assembly.GetManifestResourceStream("pos2camt54.logoQ.ico"));
			MaximizeBox = false;
			MinimizeBox = false;

			Shown += ConfigForm_Shown;
			FormClosing += ConfigForm_FormClosing;

			selOutDir = new FolderBrowserDialog();

			Label label1 = new Label();
			label1.Text = "Záloha pôvodného súboru";
			label1.AutoSize = false;
			label1.TextAlign = ContentAlignment.MiddleLeft;
			label1.Dock = DockStyle.Fill;
			// save to original?
			i_backup_original = new CheckBox();
			i_backup_original.Text = "do pod-adresára ORIGINAL";
			i_backup_original.Dock = DockStyle.Fill;

			Label label2 = new Label();
			label2.Text = "Výstupný adresár";
			label2.AutoSize = false;
			label2.TextAlign = ContentAlignment.MiddleLeft;
			label2.Dock = DockStyle.Fill;
			// output folder
			i_outdir_name = new TextBox();
			i_outdir_name.AutoSize = false;
			i_outdir_name.Dock = DockStyle.Fill;

			Button SelDir = new Button();
			SelDir.Text = "...";
			SelDir.Dock = DockStyle.Fill;
			SelDir.Click += SelDirClicked;

			// output format
			Label label3 = new Label();
			label3.Text = "Výstupný formát";
			label3.AutoSize = false;
			label3.TextAlign = ContentAlignment.MiddleLeft;
			label3.Dock = DockStyle.Fill;

			i_export_format = new ComboBox();
			i_export_format.Dock = DockStyle.Fill;
			// The combo box keeps its default drop-down style, so its Text can be typed as well as
			// picked, and whatever it holds is stored as OutputFormat.
			i_export_format.Items.AddRange(new object[] { ProgramSettings.OUTFORMAT_CAMT54, ProgramSettings.OUTFORMAT_TRX, ProgramSettings.OUTFORMAT_C53, ProgramSettings.OUTFORMAT_AXAS, ProgramSettings.OUTFORMAT_PAYU });

			// join POS with account transactions (C53)
			Label label4 = new Label();
			label4.Text = "Spájanie";
			label4.AutoSize = false;
			label4.TextAlign = ContentAlignment.MiddleLeft;
			label4.Dock = DockStyle.Fill;

			i_C53_join_files = new CheckBox();
			i_C53_join_files.Text = "POS a účtových pohybov (C53)";
			i_C53_join_files.Dock = DockStyle.Fill;

			// C54 options
			Label label5 = new Label();
			label5.Text = "Export";
			label5.AutoSize = false;
			label5.TextAlign = ContentAlignment.MiddleLeft;
			label5.Dock = DockStyle.Fill;

			i_export_empty = new CheckBox();
			i_export_empty.Text = "prázdnych XML tagov (C54)";
			i_export_empty.Dock = DockStyle.Fill;

			Label label6 = new Label();
			label6.Text = "Export";
			label6.AutoSize = false;
			label6.TextAlign = ContentAlignment.MiddleLeft;
			label6.Dock = DockStyle.Fill;

			i_export_accinname = new CheckBox();
			i_export_accinname.Text = "čísla účtu do mena súboru";
			i_export_accinname.Dock = DockStyle.Fill;

			// line
			Label linia = new Label();
			linia.Text = "";
			linia.BorderStyle = BorderStyle.Fixed3D;
			linia.AutoSize = false;
			linia.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			linia.Height = 2;

			TableLayoutPanel tlp = new TableLayoutPanel();
			// The table is sized from the client area, and the three column styles below total 480
			// pixels.
			tlp.Width = ClientSize.Width - 3;
			tlp.Height = ClientSize.Height - 3;
			tlp.ColumnCount = 3;
			tlp.RowCount = 8;
			// insert
			tlp.Controls.Add(label1);
			tlp.Controls.Add(i_backup_original);
			tlp.SetColumnSpan(i_backup_original, 2);
			tlp.Controls.Add(label2);
			tlp.Controls.Add(i_outdir_name);
			tlp.Controls.Add(SelDir);
			// output format
			tlp.Controls.Add(label3);
			tlp.Controls.Add(i_export_format);
			tlp.SetColumnSpan(i_export_format, 2);
			// line
			tlp.Controls.Add(linia);
			tlp.SetColumnSpan(linia, 3);
			// C53
			tlp.Controls.Add(label4);
			tlp.Controls.Add(i_C53_join_files);
			tlp.SetColumnSpan(i_C53_join_files, 2);
			// C54
			tlp.Controls.Add(label5);
			tlp.Controls.Add(i_export_empty);
			tlp.SetColumnSpan(i_export_empty, 2);
			tlp.Controls.Add(label6);
			tlp.Controls.Add(i_export_accinname);
			tlp.SetColumnSpan(i_export_accinname, 2);
			// table styles
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
			// Seven rows are used; the eighth style matches RowCount 8 and its row holds nothing.
			tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); // backup
			tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); // output directory + button
			tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); // output format
			tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 20)); // line
			tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); // C53 options
			tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); // C54 empty tags
			tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); // C54 account in file name
			tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
			Controls.Add(tlp);

		}

		/// <summary>
		/// Loading here rather than in the constructor means the controls show whatever settings
		/// holds at the moment the dialog opens.
		/// </summary>
		private void ConfigForm_Shown(object sender, EventArgs e)
		{
			i_outdir_name.Text = settings.OutputDirectory;
			i_export_format.Text = settings.OutputFormat;
			i_backup_original.Checked = settings.SaveToOriginal;
			i_C53_join_files.Checked = settings.C53_joinFiles;
			i_export_empty.Checked = settings.ExportEmptyTags;
			i_export_accinname.Checked = settings.ExportAccountToName;
		}

		/// <summary>
		/// Runs on OK, Cancel or the close box alike, so any close writes the control values back
		/// into settings.
		/// </summary>
		private void ConfigForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			settings.OutputDirectory = i_outdir_name.Text;
			settings.OutputFormat = i_export_format.Text;
			settings.SaveToOriginal = i_backup_original.Checked;
			settings.C53_joinFiles = i_C53_join_files.Checked;
			settings.ExportEmptyTags = i_export_empty.Checked;
			settings.ExportAccountToName = i_export_accinname.Checked;
		}

		private void SelDirClicked(object sender, EventArgs e)
		{
			selOutDir.SelectedPath = i_outdir_name.Text;
			// If the browser is cancelled or returns a blank path, the text box keeps its value.
			if (selOutDir.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(selOutDir.SelectedPath))
			{
				i_outdir_name.Text = selOutDir.SelectedPath;
			}
		}

	}
}
