using System.Drawing;
using System.Windows.Forms;

namespace bmaker
{
	partial class Form1
	{
		private System.ComponentModel.IContainer components;
		internal GroupBox groupBox1;
		internal RadioButton radioButton1, radioButton2, radioButton3;
		internal TextBox textBox1, textBox2, textBox3, textBox4, textBox5, textBox6, textBox7;
		internal CheckBox checkBox4;
		internal ListBox listBox2;
		internal Button button1, button2, button3;
		internal Label label10, label14;
		internal WebBrowser webBrowser1;
		internal Timer timer1, timer2, timer3, timer4, timer6;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		static Label NewLabel(string text, int x, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.Location = new Point(x, y);
			return label;
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			groupBox1 = new GroupBox();
			radioButton1 = new RadioButton();
			radioButton2 = new RadioButton();
			radioButton3 = new RadioButton();
			textBox1 = new TextBox();
			textBox2 = new TextBox();
			textBox3 = new TextBox();
			textBox4 = new TextBox();
			textBox5 = new TextBox();
			textBox6 = new TextBox();
			textBox7 = new TextBox();
			checkBox4 = new CheckBox();
			listBox2 = new ListBox();
			button1 = new Button();
			button2 = new Button();
			button3 = new Button();
			label10 = new Label();
			label14 = new Label();
			webBrowser1 = new WebBrowser();
			timer1 = new Timer(components);
			timer2 = new Timer(components);
			timer3 = new Timer(components);
			timer4 = new Timer(components);
			timer6 = new Timer(components);
			SuspendLayout();

			radioButton1.Text = "アメーバ";
			radioButton1.Checked = true;
			radioButton1.SetBounds(10, 18, 80, 22);
			radioButton2.Text = "FC2";
			radioButton2.SetBounds(95, 18, 60, 22);
			radioButton3.Text = "goo";
			radioButton3.SetBounds(160, 18, 60, 22);
			groupBox1.Text = "ブログ";
			groupBox1.SetBounds(10, 5, 230, 48);
			groupBox1.Controls.AddRange(new Control[] { radioButton1, radioButton2, radioButton3 });

			textBox2.SetBounds(90, 60, 150, 22);
			textBox3.SetBounds(90, 88, 150, 22);
			textBox3.PasswordChar = '*';
			button1.Text = "ログイン";
			button1.SetBounds(250, 60, 90, 26);
			button1.Click += button1_Click;
			button3.Text = "ログアウト";
			button3.SetBounds(250, 88, 90, 26);
			button3.Click += button3_Click;
			textBox5.SetBounds(90, 120, 250, 22);
			textBox4.Multiline = true;
			textBox4.ScrollBars = ScrollBars.Vertical;
			textBox4.SetBounds(90, 148, 250, 90);
			textBox7.Multiline = true;
			textBox7.ScrollBars = ScrollBars.Vertical;
			textBox7.SetBounds(90, 244, 250, 50);
			textBox6.Text = "480";
			textBox6.SetBounds(90, 300, 60, 22);
			checkBox4.Text = "下書き";
			checkBox4.SetBounds(170, 300, 80, 22);
			listBox2.AllowDrop = true;
			listBox2.HorizontalScrollbar = true;
			listBox2.SetBounds(90, 328, 250, 96);
			listBox2.DragEnter += listBox2_DragEnter;
			listBox2.DragDrop += listBox2_DragDrop;
			button2.Text = "投稿";
			button2.SetBounds(250, 430, 90, 26);
			button2.Click += button2_Click;
			label10.SetBounds(10, 465, 330, 22);
			label14.SetBounds(10, 490, 330, 22);
			textBox1.Multiline = true;
			textBox1.ReadOnly = true;
			textBox1.ScrollBars = ScrollBars.Both;
			textBox1.SetBounds(10, 515, 330, 80);
			webBrowser1.SetBounds(350, 10, 430, 585);
			webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;

			timer1.Interval = 1000;
			timer1.Tick += timer1_Tick;
			timer2.Interval = 100;
			timer2.Enabled = true;
			timer2.Tick += timer2_Tick;
			timer3.Interval = 3000;
			timer3.Tick += timer3_Tick;
			timer4.Interval = 30000;
			timer4.Tick += timer4_Tick;
			timer6.Interval = 60000;
			timer6.Tick += timer6_Tick;

			ClientSize = new Size(790, 605);
			Controls.AddRange(new Control[] {
				groupBox1, NewLabel("ID", 10, 63), textBox2, NewLabel("パスワード", 10, 91), textBox3,
				button1, button3, NewLabel("タイトル", 10, 123), textBox5, NewLabel("本文", 10, 151), textBox4,
				NewLabel("フッター", 10, 247), textBox7, NewLabel("画像の幅", 10, 303), textBox6, checkBox4,
				NewLabel("画像(ドロップ)", 10, 331), listBox2, button2, label10, label14, textBox1, webBrowser1 });
			Text = "Bメーカー";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
