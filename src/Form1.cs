/*
 * Routes the user's actions to one of three blog classes and serves as their toolbox. Each click,
 * finished page load and timer tick becomes an event number for CAmeba, CFc2 or CGoo, chosen by
 * the checked radio button. The classes call back through Form1Instance to read the inputs, drive
 * the browser and type simulated keys. They also use it to write JPEG copies of the dropped images
 * to the temp folder and build HTML that links them. Queued event numbers are delivered by timer2,
 * one per tick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace bmaker
{
	/// <summary>
	/// The main window. It hands every button, page load and timer tick to the blog class chosen
	/// on screen as an event number, and offers the classes the members they call.
	/// </summary>
	public partial class Form1 : Form
	{
		public static Form1 Form1Instance;
		public int m_nUpFileSet;
		public string m_strInputFname, m_strOutputFname, m_strOutputFname2;
		CAmeba m_cAmeba = new CAmeba();
		CFc2 m_cFc2 = new CFc2();
		CGoo m_cGoo = new CGoo();
		Queue<int> m_queEvent = new Queue<int>();
		/// <summary>
		/// Read once at start from the registry: 0 types each key with SendWait, and any other
		/// value uses Send followed by DoEvents.
		/// </summary>
		int m_nKeyInType;

		public Form1()
		{
			Form1Instance = this;
			InitializeComponent();
			m_nKeyInType = GetRegKeyInType();
			EnableDisable(0);
		}

		/// <summary>
		/// Radio button 1 picks Ameba, 2 picks FC2 and anything else picks goo; EnableDisable locks
		/// the radio group at any status but 0.
		/// </summary>
		void SendEvent(int nEvent)
		{
			if (radioButton1.Checked) m_cAmeba.Event(nEvent);
			else if (radioButton2.Checked) m_cFc2.Event(nEvent);
			else m_cGoo.Event(nEvent);
		}

		void button1_Click(object sender, EventArgs e) { SendEvent(1); }
		void button2_Click(object sender, EventArgs e) { SendEvent(2); }
		void button3_Click(object sender, EventArgs e) { SendEvent(6); }
		void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) { SendEvent(5); }
		/// <summary>
		/// One-shot: the timer turns itself off before sending 8, so it fires again only when a
		/// class sets Timer1 true.
		/// </summary>
		void timer1_Tick(object sender, EventArgs e) { timer1.Enabled = false; SendEvent(8); }
		/// <summary>
		/// Delivers at most one queued event per 100 ms tick, in the order queued.
		/// </summary>
		void timer2_Tick(object sender, EventArgs e) { if (m_queEvent.Count > 0) SendEvent(m_queEvent.Dequeue()); }
		void timer3_Tick(object sender, EventArgs e) { SendEvent(9); }
		void timer4_Tick(object sender, EventArgs e) { SendEvent(7); }
		void timer6_Tick(object sender, EventArgs e) { SendEvent(10); }

		void listBox2_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		void listBox2_DragDrop(object sender, DragEventArgs e)
		{
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			listBox2.Items.Clear();
			listBox2.Items.AddRange(files);
		}

		public string Label10 { set { label10.Text = value; } }
		public string Label14 { set { label14.Text = value; } }
		public string TextBoxText1 { set { textBox1.Text = value; } }
		public string TextBoxText2 { get { return textBox2.Text; } }
		public string TextBoxText3 { get { return textBox3.Text; } }
		public string TextBoxText4 { get { return textBox4.Text; } }
		public string TextBoxText5 { get { return textBox5.Text; } }
		public string TextBoxText7 { get { return textBox7.Text; } }
		public bool CheckBox4Checked { get { return checkBox4.Checked; } }
		public int ListBox2ItemsCount { get { return listBox2.Items.Count; } }
		public string ListBox2Text { get { return listBox2.Text; } }
		public int ListBox2SelectedIndex { set { listBox2.SelectedIndex = value; } }
		public bool Timer1 { set { timer1.Enabled = value; } }
		public bool Timer3 { set { timer3.Enabled = value; } }
		public bool Timer4 { set { timer4.Enabled = value; } }
		public bool Timer6 { set { timer6.Enabled = value; } }

		/// <summary>
		/// Status 0 enables only the login inputs (ID, password and blog choice), 3 enables only
		/// logout, and 4 enables post and logout. Any other status disables all of them.
		/// </summary>
		public void EnableDisable(int status)
		{
			button1.Enabled = textBox2.Enabled = textBox3.Enabled = groupBox1.Enabled = status == 0;
			button2.Enabled = status == 4;
			button3.Enabled = status == 3 || status == 4;
		}

		public void SetEventQue(int nEvent) { m_queEvent.Enqueue(nEvent); }

		/// <summary>
		/// Image width from textBox6: "480" gives 480, and an empty or non-numeric entry gives 0.
		/// </summary>
		public int SetTextBox6()
		{
			int n;
			return int.TryParse(textBox6.Text, out n) ? n : 0;
		}

		public void SetImm() { webBrowser1.ImeMode = ImeMode.Off; }

		// The copies are named from the input's name plus a short suffix without "_", which
		// Mono's SendKeys types as "-".
		static string OutName(string strInput, string strSuffix)
		{
			return Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(strInput) + strSuffix + ".jpg");
		}

		public void SetOutParam()
		{
			// For an input of C:\pics\cat.png these become cats.jpg and catb.jpg in the temp
			// folder; MakeImg writes the first and CnvImg the second.
			m_strOutputFname = OutName(m_strInputFname, "s");
			m_strOutputFname2 = OutName(m_strInputFname, "b");
		}

		/// <summary>
		/// Needs m_strInputFname set and SetOutParam called first. Keeps the aspect ratio with
		/// integer division: a 1600×1200 source at width 480 gives 480×360 (1200*480/1600).
		/// </summary>
		public void MakeImg()
		{
			int nWidth = SetTextBox6();
			using (Image src = Image.FromFile(m_strInputFname))
			using (Bitmap dst = new Bitmap(src, nWidth, src.Height * nWidth / src.Width))
				dst.Save(m_strOutputFname, ImageFormat.Jpeg);
		}

		public void CnvImg(long quality)
		{
			ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
			using (EncoderParameters param = new EncoderParameters(1))
			using (Image src = Image.FromFile(m_strInputFname)) {
				param.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
				src.Save(m_strOutputFname2, codec, param);
			}
		}

		/// <summary>
		/// Expects the browser to show a page listing the uploads, since every src or href value in
		/// the body is a candidate. For a dropped cat.png, the link goes to the first URL ending in
		/// /catb.jpg and the image to the first ending in /cats.jpg. A name with no match writes an
		/// empty attribute.
		/// </summary>
		public string MakeHtmp()
		{
			List<string> urls = Regex.Matches(WebBrowser1Document().Body.InnerHtml, "(?:src|href)=\"([^\"]*)\"")
				.Cast<Match>().Select(m => m.Groups[1].Value).ToList();
			StringBuilder sb = new StringBuilder();
			foreach (object item in listBox2.Items) {
				string small = "/" + Path.GetFileName(OutName(item.ToString(), "s"));
				string large = "/" + Path.GetFileName(OutName(item.ToString(), "b"));
				sb.AppendFormat("<a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" border=\"0\"></a><br>",
					urls.FirstOrDefault(u => u.EndsWith(large)), urls.FirstOrDefault(u => u.EndsWith(small)));
			}
			return sb.ToString();
		}

		public void KeyIn(string s, int len)
		{
			for (int i = 0; i < len; i++) {
				// Characters that SendKeys reads as codes are wrapped in braces so they are typed
				// literally, e.g. ( becomes {(}. len must not exceed s.Length.
				string key = "+^%~(){}[]".IndexOf(s[i]) != -1 ? "{" + s[i] + "}" : s[i].ToString();
				if (m_nKeyInType == 0) {
					SendKeys.SendWait(key);
				}
				else {
					// Send returns at once; DoEvents lets the form process the keystroke before
					// the next one.
					SendKeys.Send(key);
					Application.DoEvents();
				}
			}
		}

		public void KeyInEnter() { SendKeys.SendWait("{ENTER}"); }

		public int GetRegKeyInType()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\bmaker"))
				return (int)key.GetValue("KeyInType", 0);
		}

		public void SetRegKeyInType(int nType)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\bmaker"))
				key.SetValue("KeyInType", nType);
		}

		public void APClose() { Close(); }

		public void Form2ShowDialog()
		{
			using (Form2 form2 = new Form2())
				form2.ShowDialog(this);
		}

		public void WebBrowser1Url(string url) { webBrowser1.Navigate(url); }
		public HtmlDocument WebBrowser1Document() { return webBrowser1.Document; }
		public HtmlElement WebBrowser1DocumentGetElementById(string id) { return webBrowser1.Document.GetElementById(id); }
		public void WebBrowser1DocumentFormsInvokeMember(int i) { webBrowser1.Document.Forms[i].InvokeMember("submit"); }
		public HtmlElementCollection WebBrowser1DocumentAllGetElementsByName(string name) { return webBrowser1.Document.All.GetElementsByName(name); }
		public void WebBrowser1JavaScript(string code) { webBrowser1.Navigate("javascript:" + code); }
	}
}
