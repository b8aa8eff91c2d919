/*
 * Builds a modal dialog in code on each call so the user can edit an account and a bank code
 * passed by reference. The controls are laid out at fixed positions, and the edited texts are
 * returned through the same ref arguments.
 */
using System.Windows.Forms;

namespace pos2camt54
{
	public class AccountForm
    {
		public AccountForm()
        {
        }

		public DialogResult Show(string title, ref string account, ref string bank)
		{
			Form frm = new Form();
			Label lbl1 = new Label();
			Label lbl2 = new Label();
			TextBox txt1 = new TextBox();
			TextBox txt2 = new TextBox();
			Button btn = new Button();

			frm.Text = title;
			lbl1.Text = "Účet";
			lbl2.Text = "Banka";
			txt1.Text = account;
			txt2.Text = bank;
			btn.Text = "OK";
			btn.DialogResult = DialogResult.OK;

			lbl1.SetBounds(10, 10, 250, 15);
			lbl2.SetBounds(270, 10, 150, 15);
			txt1.SetBounds(12, 30, 250, 20);
			txt2.SetBounds(272, 30, 150, 20);
			btn.SetBounds(350, 60, 75, 23);
			lbl1.AutoSize = true;
			lbl2.AutoSize = true;
			btn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			frm.ClientSize = new System.Drawing.Size(430, 90);
			frm.Controls.AddRange(new Control[] { lbl1, lbl2, txt1, txt2, btn });
			frm.FormBorderStyle = FormBorderStyle.FixedDialog;
			frm.StartPosition = FormStartPosition.CenterScreen;
			frm.ControlBox = false;
			frm.AcceptButton = btn;

			// ShowDialog blocks until the form closes, for example through OK or Enter via
			// AcceptButton. Both texts are then copied back into the ref arguments whatever result
			// is returned.
			DialogResult res = frm.ShowDialog();
			account = txt1.Text;
			bank = txt2.Text;

			return res;
		}
	}
}
