// Stand-in for the IE WebBrowser control, compiled only on builds that are not Windows: Mono's
// WebBrowser has no engine on Debian and its HtmlElement.Focus() throws. It loads pages over
// HTTP (BMAKER_SERVER sends every request to that server as /<host><path>?<query>), keeps
// cookies, follows redirects, parses the page into HtmlDocument, runs its scripts in Jint,
// takes typed keys into the focused element and paints the page's visible text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace bmaker
{
	public class WebBrowser : Control
	{
		public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
		public HtmlDocument Document { get; private set; }
		readonly CookieContainer m_cookies = new CookieContainer();
		int m_nLoad;

		public WebBrowser()
		{
			SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
			BackColor = System.Drawing.Color.White;
		}

		public void Navigate(string url)
		{
			if (url.StartsWith("javascript:")) {
				BeginInvoke((Action)(() => Document?.Run(url.Substring(11))));
				return;
			}
			Load(new Uri(url), "GET", null, null);
		}

		// A new load makes every earlier one stale: its page is dropped, and a page whose
		// DocumentCompleted handlers started a load raises no more of them.
		internal void Load(Uri url, string method, string contentType, byte[] body)
		{
			int nLoad = ++m_nLoad;
			Task.Run(() => Fetch(url, method, contentType, body)).ContinueWith(t => {
				if (!IsDisposed) BeginInvoke((Action)(() => Show(nLoad, t.Result.Item1, t.Result.Item2)));
			});
		}

		Tuple<Uri, string> Fetch(Uri url, string method, string contentType, byte[] body)
		{
			try {
				for (;;) {
					string server = Environment.GetEnvironmentVariable("BMAKER_SERVER");
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.IsNullOrEmpty(server) ? url
						: new Uri(server.TrimEnd('/') + "/" + url.Host + url.PathAndQuery));
					request.AllowAutoRedirect = false;
					request.CookieContainer = m_cookies;
					request.Method = method;
					if (body != null) {
						request.ContentType = contentType;
						using (Stream stream = request.GetRequestStream())
							stream.Write(body, 0, body.Length);
					}
					HttpWebResponse response;
					try {
						response = (HttpWebResponse)request.GetResponse();
					}
					catch (WebException e) when (e.Response != null) {
						response = (HttpWebResponse)e.Response;
					}
					using (response) {
						string location = response.Headers["Location"];
						if ((int)response.StatusCode / 100 == 3 && location != null) {
							url = new Uri(url, location);
							method = "GET";
							body = null;
							continue;
						}
						// Every response is decoded as UTF-8 whatever charset the page declares,
						// unlike the IE control.
						using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
							return Tuple.Create(url, reader.ReadToEnd());
					}
				}
			}
			catch (Exception e) {
				return Tuple.Create(url, "<html><body><h1>" + HtmlElement.Escape(e.Message, false) + "</h1></body></html>");
			}
		}

		void Show(int nLoad, Uri url, string html)
		{
			if (nLoad != m_nLoad) {
				return;
			}
			Document = new HtmlDocument(this, url, html);
			Invalidate();
			int nFrames = Document.All.Where(e => e.TagName == "iframe").Count();
			// Fires DocumentCompleted once for each iframe and once for the page, each time with
			// the page's URL; the IE control gives each frame's event that frame's own URL.
			for (int i = 0; i <= nFrames && nLoad == m_nLoad; i++) {
				DocumentCompleted?.Invoke(this, new WebBrowserDocumentCompletedEventArgs(url));
			}
		}

		internal void Submit(HtmlElement form)
		{
			List<HtmlElement> fields = form.Descendants().Where(e => e.GetAttribute("name") != "" &&
				(e.TagName == "textarea" || e.TagName == "select" || e.TagName == "input" &&
				e.GetAttribute("type") != "submit" && (!e.IsCheckable || e.GetAttribute("checked") == "True"))).ToList();
			Uri action = new Uri(Document.Url, form.GetAttribute("action"));
			bool post = form.GetAttribute("method").ToLower() == "post";
			if (fields.Any(e => e.GetAttribute("type") == "file")) {
				string boundary = "----bmaker" + DateTime.Now.Ticks.ToString("x");
				MemoryStream body = new MemoryStream();
				foreach (HtmlElement field in fields) {
					string value = field.Value;
					string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.GetAttribute("name") + "\"";
					byte[] data = Encoding.UTF8.GetBytes(value);
					if (field.GetAttribute("type") == "file") {
						bool exists = value != "" && File.Exists(value);
						head += "; filename=\"" + (exists ? Path.GetFileName(value) : "") + "\"\r\nContent-Type: application/octet-stream";
						data = exists ? File.ReadAllBytes(value) : new byte[0];
					}
					byte[] headBytes = Encoding.UTF8.GetBytes(head + "\r\n\r\n");
					body.Write(headBytes, 0, headBytes.Length);
					body.Write(data, 0, data.Length);
					body.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] tail = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
				body.Write(tail, 0, tail.Length);
				Load(action, "POST", "multipart/form-data; boundary=" + boundary, body.ToArray());
				return;
			}
			string query = string.Join("&", fields.Select(e => Uri.EscapeDataString(e.GetAttribute("name")) + "=" + Uri.EscapeDataString(e.Value)));
			if (post) {
				Load(action, "POST", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(query));
			}
			else {
				Load(new Uri(action.GetLeftPart(UriPartial.Path) + "?" + query), "GET", null, null);
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return keyData == Keys.Enter || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			HtmlElement form = Document?.Focused?.Ancestors().FirstOrDefault(a => a.TagName == "form");
			if (e.KeyCode == Keys.Enter && form != null) {
				Submit(form);
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			HtmlElement focused = Document?.Focused;
			if (focused != null && !char.IsControl(e.KeyChar)) {
				focused.InnerText = focused.Value + e.KeyChar;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Document != null) {
				// Paints only the body's text, with no layout, images or form controls, unlike the
				// IE control.
				TextRenderer.DrawText(e.Graphics, Document.Body.OuterText, Font, ClientRectangle, ForeColor,
					TextFormatFlags.WordBreak | TextFormatFlags.Left | TextFormatFlags.Top);
			}
		}
	}
}
