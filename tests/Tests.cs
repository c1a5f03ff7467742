/*
 * Drives the program's main form end to end. Main makes a fresh temporary data folder, starts the
 * server from bmaker.server on a free loopback port in a background thread, then calls every
 * static non-public method whose name starts with Test on this thread. Each test builds a form
 * through Open, clicks its buttons, drops files through the private drop handler and polls with
 * WaitFor, which pumps the message loop so the form and a closer timer keep running. The closer
 * records each dialog into s_messages, and the assertions match against those texts and against
 * Status. The exit code is 1 if any test failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace bmaker.tests
{
	/// <summary>
	/// Runs each Test* method on this thread against Form1 as the program builds it, with the
	/// blog-server stand-in started here, and prints "N passed, N failed".
	/// </summary>
	static class Tests
	{
		/// <summary>
		/// Chosen once by FreePort; Open builds the default server address from it, and tests that
		/// need no answering server pass another address.
		/// </summary>
		static int s_nPort;
		/// <summary>
		/// s_strData is the per-run root; the server stores under its server subfolder, which
		/// Stored reads, and s_strInput holds the generated images.
		/// </summary>
		static string s_strData, s_strInput;
		/// <summary>
		/// Texts of closed message boxes, or type names of other closed forms; Open clears it, so a
		/// wait matches only messages from the current form unless a test clears it again.
		/// </summary>
		static readonly List<string> s_messages = new List<string>();

		[STAThread]
		static int Main()
		{
			// A new GUID-named folder per run keeps articles from earlier runs out of the Max
			// lookup in PostJob.
			s_strData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bmaker-test-" + Guid.NewGuid().ToString("N"))).FullName;
			s_strInput = Directory.CreateDirectory(Path.Combine(s_strData, "input")).FullName;
			s_nPort = FreePort();
			// Arguments are port, storage folder, user and password, matching the "bmuser" and
			// "secret" that Open enters; IsBackground lets the process exit while the server
			// thread still runs.
			new Thread(() => bmaker.server.Server.Main(new[] { s_nPort.ToString(), Path.Combine(s_strData, "server"), "bmuser", "secret" })) { IsBackground = true }.Start();
			// Message boxes and the "posted" dialog are recorded and closed from a timer.
			System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 300, Enabled = true };
			// Ticks run only while the message loop is pumped, which WaitFor does through
			// DoEvents.
			closer.Tick += (s, e) => {
				// ToList takes a snapshot because Close removes forms from Application.OpenForms
				// during the loop.
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList()) {
					// A form with a private msgbox_text field is recorded by that text; any other
					// form by its type name, which is why PostJob waits for "Form2".
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					s_messages.Add(text != null ? (string)text.GetValue(form) : form.GetType().Name);
					form.Close();
				}
			};
			int nPassed = 0, nFailed = 0;
			// GetMethods promises no particular order, so each test sets up its own form and
			// inputs.
			foreach (MethodInfo test in typeof(Tests).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Where(m => m.Name.StartsWith("Test"))) {
				try {
					test.Invoke(null, null);
					nPassed++;
					Console.WriteLine("PASS " + test.Name);
				}
				catch (TargetInvocationException e) {
					nFailed++;
					Console.WriteLine("FAIL " + test.Name + ": " + e.InnerException);
				}
				// Forms a test left open are closed so the next test starts with no Form1 open.
				foreach (Form1 form in Application.OpenForms.OfType<Form1>().ToList()) form.Close();
			}
			Console.WriteLine("{0} passed, {1} failed", nPassed, nFailed);
			return nFailed == 0 ? 0 : 1;
		}

		static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is read back and released.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		// blog: 1 Ameba, 2 FC2, 3 goo.
		static Form1 Open(int blog, string server = null, string password = "secret", int keyInType = 0)
		{
			// A null server means the local server on s_nPort; both settings are written before
			// Form1 is constructed.
			Environment.SetEnvironmentVariable("BMAKER_SERVER", server ?? "http://127.0.0.1:" + s_nPort);
			Registry.CurrentUser.CreateSubKey(@"Software\bmaker").SetValue("KeyInType", keyInType);
			s_messages.Clear();
			Form1 form = new Form1();
			// Blog 1 to 3 selects radioButton1 to 3; any other value throws
			// IndexOutOfRangeException.
			new[] { form.radioButton1, form.radioButton2, form.radioButton3 }[blog - 1].Checked = true;
			form.textBox2.Text = "bmuser";
			form.textBox3.Text = password;
			form.Show();
			form.Activate();
			return form;
		}

		static void WaitFor(Func<bool> done, string what, int seconds = 60)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// Polls every 10 ms; after the given seconds it throws with the recorded messages and
			// the texts of label14 and label10 for diagnosis.
			while (!done()) {
				if (watch.Elapsed.TotalSeconds > seconds) {
					throw new Exception("timed out waiting for " + what + "; messages: " + string.Join(" | ", s_messages) +
						"; state: " + Form1.Form1Instance.label14.Text + " " + Form1.Form1Instance.label10.Text);
				}
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		static void WaitForMessage(string text, int seconds = 60)
		{
			// A substring match, so a code such as "05-05-01" matches inside a longer message.
			WaitFor(() => s_messages.Any(m => m.Contains(text)), "message " + text, seconds);
		}

		static void Assert(bool condition, string what)
		{
			if (!condition) throw new Exception("expected " + what + "; messages: " + string.Join(" | ", s_messages));
		}

		static int Status(Form1 form)
		{
			// The checked radio button picks which private blog field holds the status; the cast
			// to int fails if m_nStatus is not an int.
			string name = form.radioButton1.Checked ? "m_cAmeba" : form.radioButton2.Checked ? "m_cFc2" : "m_cGoo";
			object blog = typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			return (int)blog.GetType().GetField("m_nStatus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(blog);
		}

		static void Drop(Form1 form, params string[] files)
		{
			// No real drag happens: the handler gets a FileDrop data object with the paths in the
			// given order, repeats included.
			DataObject data = new DataObject(DataFormats.FileDrop, files);
			typeof(Form1).GetMethod("listBox2_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(form, new object[] { form.listBox2, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
		}

		// Blocks of random colours, saved as JPEG at full quality; a 1200 x 900 one is over
		// 500,000 bytes, so its full-size copy has to be recompressed.
		static string Image(string name, int width = 640, int height = 480)
		{
			string path = Path.Combine(s_strInput, name);
			// Seeding from the name's hash gives the same pattern for a name within a run.
			Random random = new Random(name.GetHashCode());
			using (Bitmap bitmap = new Bitmap(width, height)) {
				using (Graphics g = Graphics.FromImage(bitmap))
					for (int y = 0; y < bitmap.Height; y += 4)
						for (int x = 0; x < bitmap.Width; x += 4)
							using (Brush brush = new SolidBrush(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256))))
								g.FillRectangle(brush, x, y, 4, 4);
				// Random 4 x 4 blocks at quality 100 compress poorly, which keeps the files large.
				EncoderParameters param = new EncoderParameters(1);
				param.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
				bitmap.Save(path, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), param);
			}
			return path;
		}

		static string Stored(string service, string file) { return Path.Combine(s_strData, "server", service, file); }

		static void LogIn(Form1 form)
		{
			form.button1.PerformClick();
			// The tests treat status 4 as logged in and ready to post.
			WaitFor(() => Status(form) == 4, "status 4");
		}

		static void WrongPasswordShows(int blog, string message)
		{
			Form1 form = Open(blog, password: "wrong");
			form.button1.PerformClick();
			WaitForMessage(message);
			Assert(Status(form) == 0, "status 0 after a wrong password");
			form.Close();
		}

		// A failed upload shows its message, flips the key-in type for the next start and closes.
		static void FailedUploadCloses(Form1 form, int keyInType)
		{
			// The upload gets 120 seconds to fail before the message is expected.
			WaitForMessage("画像転送に失敗しました。", 120);
			WaitForMessage("05-05-01");
			WaitFor(() => form.IsDisposed, "the program to close");
			// The stored value is read back as an int, matching how Open writes it.
			Assert((int)Registry.CurrentUser.OpenSubKey(@"Software\bmaker").GetValue("KeyInType") == keyInType, "key-in type " + keyInType);
		}

		static void TestLoginWithEmptyIdShowsMessage()
		{
			Form1 form = Open(1);
			// Open filled the ID, so it is cleared after Open to test the empty case.
			form.textBox2.Text = "";
			form.button1.PerformClick();
			WaitForMessage("ID、または、パスワードを入力してください。");
			Assert(Status(form) == 0 && form.button1.Enabled, "status 0");
		}

		// The job: log in, drop two images, post, close the "posted" dialog, ready again, log out;
		// then what the server stored: a copy at the textBox6 width and a copy under the size
		// limit of each image, and the article with the markup between body and footer.
		static void PostJob(int blog, string service, string host, bool draft, string title, string storedTitle, int limit)
		{
			// The 1200 x 900 image exceeds the limit, so its large stored copy shows recompression
			// worked.
			string one = Image(service + "one.jpg"), two = Image(service + "two.jpg", 1200, 900);
			Assert(new FileInfo(two).Length > limit, "an input whose copy needs recompressing");
			Form1 form = Open(blog);
			LogIn(form);
			Drop(form, one, two);
			form.textBox5.Text = title;
			form.textBox4.Text = "body text";
			form.textBox7.Text = "footer text";
			form.checkBox4.Checked = draft;
			form.button2.PerformClick();
			WaitForMessage("Form2", 120);
			WaitFor(() => Status(form) == 4, "ready again");
			form.button3.PerformClick();
			WaitFor(() => Status(form) == 0 && form.button1.Enabled, "logged out");
			string markup = "";
			foreach (string name in new[] { service + "one", service + "two" }) {
				// Stored names add s for the small copy and b for the large one; 480 is the width
				// the form starts with in textBox6.
				using (Bitmap small = new Bitmap(Stored(service, "img/" + name + "s.jpg"))) Assert(small.Width == 480, "the small copy 480 wide");
				Assert(new FileInfo(Stored(service, "img/" + name + "b.jpg")).Length < limit, "the large copy under " + limit);
				// Each image adds a link to its large copy wrapping its small copy, then a br tag.
				markup += string.Format("<a href=\"http://{0}/img/{1}b.jpg\" target=\"_blank\"><img src=\"http://{0}/img/{1}s.jpg\" border=\"0\"></a><br>", host, name);
			}
			// Takes the article file whose path sorts last.
			string article = File.ReadAllText(Directory.GetFiles(Stored(service, "articles")).Max());
			// The blog-3 case expects an empty title to be stored as "無題".
			Assert(article == "title: " + storedTitle + "\nstate: " + (draft ? "draft" : "public") + "\n\nbody text" + markup + "footer text", "the article, not " + article);
		}

		static void TestFc2PostsDroppedImagesAndLogsOut()
		{
			PostJob(2, "fc2", "blog49.fc2.com", false, "FC2 title", "FC2 title", 500000);
		}

		static void TestFc2WrongPasswordTimeoutAndPostChecks()
		{
			WrongPasswordShows(2, "ログインＩＤもしくはパスワードが異なります");

			// This listener never accepts, so no reply comes and the login waits for timer4,
			// shortened to one second.
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			Form1 form = Open(2, "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
			form.timer4.Interval = 1000;
			form.button1.PerformClick();
			WaitForMessage("エラーが発生しました。\n01-07-01");
			Assert(Status(form) == 0 && form.label10.Text == "ログアウト中", "logged out after the timeout");
			silent.Stop();
			form.Close();

			form = Open(2);
			LogIn(form);
			form.button2.PerformClick();
			WaitForMessage("アップロード画像ファイルを指定(ドロップ)してください");
			string image = Image("fc2check.jpg");
			// Six copies of one path exceed this blog's limit of five.
			Drop(form, Enumerable.Repeat(image, 6).ToArray());
			form.button2.PerformClick();
			WaitForMessage("アップロード画像は最大5ファイルまでです");
			Drop(form, image);
			// 379 and 671 lie just outside 380 to 670, and "x" is not a number.
			foreach (string width in new[] { "379", "671", "x" }) {
				form.textBox6.Text = width;
				// Cleared each pass so every value must raise its own message.
				s_messages.Clear();
				form.button2.PerformClick();
				WaitForMessage("380～670の範囲を設定してください");
			}
			Assert(Status(form) == 4, "still ready to post");
		}

		static void TestAmebaPostsDraftAndLogsOut()
		{
			// A 6400 x 4800 image's full-size copy stays over 500,000 bytes even at quality 0: it
			// is sent as it is then, and the quality does not fall below 0.
			Form1 form = Open(1);
			LogIn(form);
			string huge = Image("amebahuge.jpg", 6400, 4800);
			Drop(form, huge);
			// A label10 text starting with "画像を-" would show a negative quality, so this timer
			// fails the test if one appears.
			System.Windows.Forms.Timer below = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
			below.Tick += (s, e) => {
				if (form.label10.Text.StartsWith("画像を-")) { below.Dispose(); throw new Exception("quality below 0: " + form.label10.Text); }
			};
			form.button2.PerformClick();
			WaitForMessage("Form2", 300);
			below.Dispose();
			// A size of 500,000 or more shows the copy was sent without reaching the limit.
			Assert(new FileInfo(Stored("ameba", "img/amebahugeb.jpg")).Length >= 500000, "the copy at quality 0 sent");
			form.Close();
			File.Delete(huge);

			PostJob(1, "ameba", "blog.ameba.jp", true, "Ameba title", "Ameba title", 500000);
		}

		static void TestAmebaLoginErrorsAndFileLimit()
		{
			WrongPasswordShows(1, "ログインできません。\nIDとパスワードをご確認ください");

			// FreePort releases its port, so nothing listens there and the connection is refused.
			Form1 form = Open(1, "http://127.0.0.1:" + FreePort());
			form.button1.PerformClick();
			WaitForMessage("ログイン画面へ接続できません。");
			Assert(Status(form) == 0, "status 0 without a server");
			form.Close();

			form = Open(1);
			LogIn(form);
			// Nine files exceed this blog's limit of eight.
			Drop(form, Enumerable.Repeat(Image("amebacheck.jpg"), 9).ToArray());
			form.button2.PerformClick();
			WaitForMessage("アップロード画像は最大８ファイルまでです");
			Assert(Status(form) == 4, "still ready to post");
		}

		// Mono's SendKeys types "_" as "-", so the typed path names no file and the upload
		// fails: the key-in type flips for the next start and the program closes.
		static void TestAmebaFailedUploadFlipsKeyInTypeAndCloses()
		{
			Form1 form = Open(1);
			LogIn(form);
			Drop(form, Image("ameba_typed.jpg"));
			form.button2.PerformClick();
			FailedUploadCloses(form, 1);
		}

		static void TestGooPostsUntitledAndLogsOut()
		{
			PostJob(3, "goo", "blog.goo.ne.jp", false, "", "無題", 1000000);
		}

		static void TestGooLoginAndUploadErrors()
		{
			WrongPasswordShows(3, "gooIDまたはログインパス ワードが誤っています。ご確認のうえ、再度ご入力ください。");

			// Key-in type 1 (SendKeys.Send) types the paths; the failure flips it back to 0.
			Form1 form = Open(3, keyInType: 1);
			LogIn(form);
			// "gooabcdefghi.jpg" has 16 characters, over the limit of 13, while "goo.jpg" has 7.
			Drop(form, Image("goo.jpg"), Image("gooabcdefghi.jpg"));
			form.button2.PerformClick();
			WaitForMessage("ファイル名は拡張子を含めて13文字以下にしてください");
			Assert(Status(form) == 4, "still ready to post");

			// A file is stored as gooagains.jpg before the same name is uploaded; that upload then
			// fails.
			File.Copy(Image("gooagain.jpg"), Stored("goo", "img/gooagains.jpg"));
			Drop(form, Image("gooagain.jpg"));
			form.button2.PerformClick();
			FailedUploadCloses(form, 0);
		}
	}
}
