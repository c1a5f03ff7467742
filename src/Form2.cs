/*
 * Builds a small fixed-size dialog, centred on its owner. Its OK button is also the Accept button,
 * so clicking it or pressing Enter closes the dialog with DialogResult.OK.
 */
using System.Windows.Forms;

namespace bmaker
{
	/// <summary>
	/// The "posted" dialog that Form1.Form2ShowDialog shows after an article is sent.
	/// </summary>
	public class Form2 : Form
	{
		public Form2()
		{
			Label label1 = new Label();
			Button button1 = new Button();
			label1.Text = "投稿しました";
			label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			label1.SetBounds(10, 10, 220, 40);
			button1.Text = "OK";
			button1.DialogResult = DialogResult.OK;
			button1.SetBounds(80, 60, 80, 28);
			Controls.Add(label1);
			Controls.Add(button1);
			AcceptButton = button1;
			Text = "Bメーカー";
			ClientSize = new System.Drawing.Size(240, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
		}
	}
}
