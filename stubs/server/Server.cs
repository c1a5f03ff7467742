// Stand-in for the Ameba, FC2 and goo blog servers, which can't be had here. One HttpListener
// program on 127.0.0.1: mono server.exe PORT DATA-FOLDER ID PASSWORD. The browser stand-in sends
// each request as /<host><path>?<query>. It checks the one account, keeps a session cookie per
// service, stores uploads in DATA-FOLDER/<service>/img (served back at http://<host>/img/<name>)
// and articles in DATA-FOLDER/<service>/articles, and lists both.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace bmaker.server
{
	public class Server
	{
		static string s_data, s_id, s_password;
		static readonly Dictionary<string, string> s_sessions = new Dictionary<string, string>();

		HttpListenerContext m_ctx;
		string m_host, m_path, m_service;
		readonly Dictionary<string, string> m_fields = new Dictionary<string, string>();
		readonly Dictionary<string, Tuple<string, byte[]>> m_files = new Dictionary<string, Tuple<string, byte[]>>();

		public static void Main(string[] args)
		{
			s_data = args[1];
			s_id = args[2];
			s_password = args[3];
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
			listener.Start();
			Console.WriteLine("blog server stand-in on http://127.0.0.1:" + args[0] + "/");
			for (;;) {
				HttpListenerContext ctx = listener.GetContext();
				try {
					new Server(ctx).Handle();
				}
				catch (Exception e) {
					Console.Error.WriteLine(e);
					ctx.Response.StatusCode = 500;
				}
				ctx.Response.Close();
			}
		}

		Server(HttpListenerContext ctx)
		{
			m_ctx = ctx;
			string[] parts = ctx.Request.Url.AbsolutePath.TrimStart('/').Split(new[] { '/' }, 2);
			m_host = parts[0];
			m_path = "/" + (parts.Length > 1 ? parts[1] : "");
			m_service = m_host.Contains("ameba") ? "ameba" : m_host.Contains("fc2") ? "fc2" : "goo";
			ParseQuery(ctx.Request.Url.Query.TrimStart('?'));
			byte[] body;
			using (MemoryStream ms = new MemoryStream()) {
				ctx.Request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string type = ctx.Request.ContentType ?? "";
			if (type.StartsWith("multipart/form-data")) {
				ParseMultipart(body, Encoding.ASCII.GetBytes("--" + type.Substring(type.IndexOf("boundary=") + 9)));
			}
			else {
				ParseQuery(Encoding.UTF8.GetString(body));
			}
		}

		void ParseQuery(string query)
		{
			foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
				string[] kv = pair.Split(new[] { '=' }, 2);
				m_fields[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
			}
		}

		static int IndexOf(byte[] data, byte[] pattern, int start)
		{
			for (int i = start; i <= data.Length - pattern.Length; i++) {
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j]) j++;
				if (j == pattern.Length) return i;
			}
			return -1;
		}

		void ParseMultipart(byte[] body, byte[] delimiter)
		{
			byte[] blank = { 13, 10, 13, 10 };
			for (int pos = IndexOf(body, delimiter, 0); pos >= 0;) {
				int start = pos + delimiter.Length + 2;
				int headEnd = IndexOf(body, blank, start);
				int next = headEnd < 0 ? -1 : IndexOf(body, delimiter, headEnd);
				if (next < 0) break;
				string head = Encoding.UTF8.GetString(body, start, headEnd - start);
				byte[] data = new byte[next - 2 - (headEnd + 4)];
				Array.Copy(body, headEnd + 4, data, 0, data.Length);
				string name = Regex.Match(head, "name=\"([^\"]*)\"").Groups[1].Value;
				Match filename = Regex.Match(head, "filename=\"([^\"]*)\"");
				if (filename.Success) m_files[name] = Tuple.Create(Path.GetFileName(filename.Groups[1].Value), data);
				else m_fields[name] = Encoding.UTF8.GetString(data);
				pos = next;
			}
		}

		string Field(string name) { return m_fields.TryGetValue(name, out string value) ? value : ""; }

		bool SignedIn
		{
			get {
				Cookie cookie = m_ctx.Request.Cookies[m_service];
				return cookie != null && s_sessions.TryGetValue(m_service, out string sid) && cookie.Value == sid;
			}
		}

		bool LogIn(string id, string password)
		{
			if (id != s_id || password != s_password) return false;
			s_sessions[m_service] = Guid.NewGuid().ToString("N");
			m_ctx.Response.AppendCookie(new Cookie(m_service, s_sessions[m_service], "/"));
			return true;
		}

		void Page(string body)
		{
			byte[] data = Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"></head><body>" + body + "</body></html>");
			m_ctx.Response.ContentType = "text/html; charset=utf-8";
			m_ctx.Response.OutputStream.Write(data, 0, data.Length);
		}

		void Redirect(string url)
		{
			m_ctx.Response.StatusCode = 302;
			m_ctx.Response.RedirectLocation = url;
		}

		string Dir(string name)
		{
			return Directory.CreateDirectory(Path.Combine(s_data, m_service, name)).FullName;
		}

		static string Esc(string s) { return WebUtility.HtmlEncode(s); }

		static bool IsImage(byte[] d)
		{
			return d.Length > 3 && (d[0] == 0xFF && d[1] == 0xD8 || d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' || d[0] == 'G' && d[1] == 'I' && d[2] == 'F');
		}

		// The uploads, each at the URL it is served back from.
		string Images()
		{
			return "<ul>" + string.Concat(Directory.GetFiles(Dir("img")).OrderBy(f => f).Select(f => string.Format(
				"<li><a href=\"http://{0}/img/{1}\"><img src=\"http://{0}/img/{1}\" width=\"80\"></a> {1}</li>", m_host, Esc(Path.GetFileName(f))))) + "</ul>";
		}

		void Store(string name, byte[] data)
		{
			File.WriteAllBytes(Path.Combine(Dir("img"), name), data);
		}

		void SaveArticle(string title, string body, bool draft)
		{
			string dir = Dir("articles");
			File.WriteAllText(Path.Combine(dir, (Directory.GetFiles(dir).Length + 1).ToString("D4") + ".txt"),
				"title: " + title + "\nstate: " + (draft ? "draft" : "public") + "\n\n" + body);
			Articles();
		}

		void Articles()
		{
			Page("<h1>記事一覧</h1><ul>" + string.Concat(Directory.GetFiles(Dir("articles")).OrderBy(f => f).Select(f => {
				string[] lines = File.ReadAllLines(f);
				return "<li>" + Esc(lines[0].Substring(7)) + " (" + lines[1].Substring(7) + ")</li>";
			})) + "</ul>");
		}

		void Handle()
		{
			if (m_path.StartsWith("/img/")) {
				byte[] data = File.ReadAllBytes(Path.Combine(Dir("img"), Path.GetFileName(m_path)));
				m_ctx.Response.ContentType = "image/jpeg";
				m_ctx.Response.OutputStream.Write(data, 0, data.Length);
			}
			else if (m_service == "ameba") Ameba();
			else if (m_service == "fc2") Fc2();
			else Goo();
		}

		// ---------------------------------------------------------------- Ameba (blog.ameba.jp)
		void AmebaLogin(string message)
		{
			Page("<h1>ログイン</h1><form method=\"post\" action=\"/ucs/login.do\">アメーバID <input type=\"text\" id=\"user_name\" name=\"user_name\">" +
				" パスワード <input type=\"password\" id=\"password\" name=\"password\"> <input type=\"submit\" value=\"ログイン\"></form>" + message);
		}

		void AmebaImages(string message)
		{
			string slots = "";
			for (int i = 0; i < 3; i++) {
				slots += (i == 1 ? "<div id=\"moreUploadImageForm\">" : "") + string.Format("<p><input type=\"file\" id=\"image_file[{0}]\" name=\"image_file[{0}]\">" +
					" タイトル <input type=\"text\" id=\"image_title[{0}]\" name=\"image_title[{0}]\"></p>", i) + (i == 2 ? "</div>" : "");
			}
			Page("<h1>画像の追加</h1>" + message + "<form method=\"post\" action=\"/ucs/upload/srvimageupload.do\" enctype=\"multipart/form-data\">" + slots +
				"<input type=\"submit\" value=\"アップロード\"></form><script>function changeDispaly(id, display) {" +
				" document.GetElementById(id).SetAttribute('style', 'display:' + display); }</script><h2>画像一覧</h2>" + Images());
		}

		void Ameba()
		{
			if (m_path == "/ucs/login.do") {
				if (LogIn(Field("user_name"), Field("password"))) Redirect("http://blog.ameba.jp/ucs/srvmenu.do");
				else AmebaLogin("<p>IDまたはパスワードが違います。ログインできない場合はヘルプをご覧ください。</p>");
			}
			else if (m_path == "/ucs/logout.do") {
				s_sessions.Remove(m_service);
				Page("<p>ログアウトしました</p><a href=\"/ucs/srvmenu.do\">ログイン</a>");
			}
			else if (!SignedIn) {
				AmebaLogin("");
			}
			else if (m_path == "/ucs/srvmenu.do") {
				Page("<h1>ブログ管理</h1><ul><li><a href=\"/ucs/entry/srventryinsertinput.do\">記事を書く</a></li>" +
					"<li><a href=\"/ucs/upload/srvimagelist.do\">画像フォルダ</a></li><li><a href=\"/ucs/entry/srventrylist.do\">記事一覧</a></li>" +
					"<li><a href=\"/ucs/logout.do\">ログアウト</a></li></ul>");
			}
			else if (m_path == "/ucs/upload/srvimagelist.do") {
				AmebaImages("");
			}
			else if (m_path == "/ucs/upload/srvimageupload.do") {
				List<int> slots = Enumerable.Range(0, 3).Where(i => m_files.ContainsKey("image_file[" + i + "]") && m_files["image_file[" + i + "]"].Item1 != "").ToList();
				string message = "<iframe src=\"about:blank\"></iframe>";
				if (slots.Count == 0) {
					message += "<p>画像を選択してください</p>";
				}
				else if (slots.Any(i => !IsImage(m_files["image_file[" + i + "]"].Item2))) {
					message += "<p>画像ではないファイルは保存できません</p>";
				}
				else {
					foreach (int i in slots) Store(m_files["image_file[" + i + "]"].Item1, m_files["image_file[" + i + "]"].Item2);
				}
				AmebaImages(message);
			}
			else if (m_path == "/ucs/entry/srventryinsertinput.do") {
				Page("<h1>記事を書く</h1><form id=\"entryForm\" method=\"post\" action=\"/ucs/entry/srventryinsertend0.do\">" +
					"タイトル <input type=\"text\" id=\"entry_title\" name=\"entry_title\"><p><a href=\"#\">HTMLタグを表示</a></p>" +
					"<textarea id=\"entry_text\" name=\"entry_text\"></textarea><input type=\"hidden\" id=\"draft\" name=\"draft\" value=\"0\"></form>" +
					"<iframe src=\"about:blank\"></iframe><iframe src=\"about:blank\"></iframe><script>function changeSave(name, action, draft) {" +
					" var form = document.GetElementById('entryForm'); form.SetAttribute('action', action);" +
					" document.GetElementById('draft').SetAttribute('value', draft); form.InvokeMember('submit'); }</script>");
			}
			else if (m_path == "/ucs/entry/srventryinsertdraft.do" || m_path == "/ucs/entry/srventryinsertend0.do") {
				SaveArticle(Field("entry_title"), Field("entry_text"), m_path.EndsWith("draft.do"));
			}
			else {
				Articles();
			}
		}

		// ---------------------------------------------------------------- FC2 (blog.fc2.com, blog49.fc2.com)
		const string Fc2Control = "http://blog49.fc2.com/control.php?mode=control&amp;process=upload";

		static string Fc2LoginForm(string heading)
		{
			return "<h1>" + heading + "</h1><form method=\"post\" action=\"http://blog.fc2.com/login\">" +
				"<input type=\"text\" id=\"id\" name=\"id\"> <input type=\"password\" id=\"pass\" name=\"pass\"> <input type=\"submit\" value=\"ログイン\"></form>";
		}

		void Fc2Files(string message)
		{
			Page("<h1>ファイル管理</h1>" + message + "<form method=\"post\" action=\"" + Fc2Control + "\" enctype=\"multipart/form-data\">" +
				"<input type=\"file\" id=\"upfile\" value=\"\" name=\"upfile\"> 説明 <input type=\"text\" id=\"description\" name=\"description\">" +
				" <input type=\"checkbox\" id=\"thumb\" name=\"thumb\" value=\"1\" checked>サムネイルを作成" +
				" <input type=\"hidden\" id=\"overwrite\" name=\"overwrite\" value=\"\"> <input type=\"submit\" value=\"アップロード\"></form>" +
				"<h2>ファイル一覧</h2>" + Images());
		}

		void Fc2()
		{
			string mode = Field("mode") + "/" + Field("process");
			if (m_path == "/login") {
				if (LogIn(Field("id"), Field("pass"))) Page("<h1>管理画面</h1><a href=\"" + Fc2Control + "\">ファイルアップロード</a>");
				else Page("<p>ログインＩＤもしくはパスワードが異なります</p>" + Fc2LoginForm("ログイン"));
			}
			else if (mode == "logging/out") {
				s_sessions.Remove(m_service);
				Page("<p>ログアウトしました。ログインして下さい</p><a href=\"http://blog.fc2.com/\">トップへ</a>");
			}
			else if (m_path == "/") {
				if (SignedIn) Page("<p>ようこそ " + Esc(s_id) + " さん</p><a href=\"" + Fc2Control + "\">管理画面</a>");
				else Page(Fc2LoginForm("ID or メールアドレスでログイン"));
			}
			else if (!SignedIn) {
				Page(Fc2LoginForm("：：ログイン：："));
			}
			else if (mode == "control/upload" && m_ctx.Request.HttpMethod == "POST") {
				Tuple<string, byte[]> file;
				if (!m_files.TryGetValue("upfile", out file) || file.Item1 == "") {
					Fc2Files("<p>アップロードするファイルを指定してください</p>");
					return;
				}
				string name = file.Item1;
				for (int n = 1; Field("overwrite") == "rename" && File.Exists(Path.Combine(Dir("img"), name)); n++) {
					name = Path.GetFileNameWithoutExtension(file.Item1) + n + Path.GetExtension(file.Item1);
				}
				Store(name, file.Item2);
				File.AppendAllText(Path.Combine(s_data, m_service, "descriptions.txt"), name + "\t" + Field("description") + "\n");
				Fc2Files("<p>ファイルをアップロードしました</p>");
			}
			else if (mode == "control/upload") {
				Fc2Files("");
			}
			else if (mode == "editor/new") {
				Page("<h1>新しく記事を書く</h1><form method=\"post\" action=\"control.php?mode=editor&amp;process=entry\">" +
					"タイトル <input type=\"text\" id=\"entry[title]\" name=\"entry[title]\"><textarea id=\"entry[body]\" name=\"entry[body]\"></textarea>" +
					"<input type=\"radio\" name=\"entry[property]\" value=\"0\">非公開 <input type=\"radio\" name=\"entry[property]\" value=\"1\" checked>公開" +
					" <input type=\"submit\" value=\"記事を保存\"></form>");
			}
			else if (mode == "editor/entry") {
				SaveArticle(Field("entry[title]"), Field("entry[body]"), Field("entry[property]") == "0");
			}
			else {
				Articles();
			}
		}

		// ---------------------------------------------------------------- goo (login.mail.goo.ne.jp, blog.goo.ne.jp)
		const string GooLogout = "<form method=\"post\" action=\"http://blog.goo.ne.jp/admin/logout\"><input type=\"submit\" value=\"ログアウト\"></form>";

		void GooLogin(string message)
		{
			Page("<h1>gooIDログイン</h1>" + message + "<form action=\"http://search.goo.ne.jp/web.jsp\"><input type=\"text\" name=\"MT\"></form>" +
				"<form action=\"/certify-cgi/reminder.cgi\"><input type=\"text\" name=\"mail\"></form>" +
				"<form method=\"post\" action=\"/certify-cgi/login.cgi\">gooID <input type=\"text\" id=\"uname\" name=\"uname\">" +
				" パスワード <input type=\"password\" id=\"pass\" name=\"pass\"><input type=\"hidden\" name=\"success\" value=\"" + Esc(Field("success")) + "\">" +
				" <input type=\"submit\" value=\"ログイン\"></form>");
		}

		void GooImages(string message)
		{
			string slots = "";
			for (int i = 0; i < 2; i++) {
				slots += string.Format("<p>タイトル <input type=\"text\" id=\"raw_title[{0}]\" name=\"raw_title[{0}]\">" +
					" <input type=\"file\" id=\"userfile[{0}]\" name=\"userfile[{0}]\"></p>", i);
			}
			Page("<h1>画像管理</h1><p>画像のアップロードや整理ができます</p>" + message + GooLogout +
				"<form method=\"post\" action=\"/admin/imgmanage/upload\" enctype=\"multipart/form-data\">" +
				"<input type=\"radio\" name=\"upload_size\" value=\"0\" checked>元のサイズ <input type=\"radio\" name=\"upload_size\" value=\"1\">縮小" +
				slots + "<input type=\"submit\" value=\"アップロード\"></form><h2>画像一覧</h2>" + Images());
		}

		string GooCheck(string title, Tuple<string, byte[]> file)
		{
			if (title == "") return "画像のタイトルが入力されていません";
			if (!Regex.IsMatch(file.Item1, @"\.(gif|jpe?g|png)$", RegexOptions.IgnoreCase)) return "アップロードできる画像はgif/jpg/pngのみです";
			if (File.Exists(Path.Combine(Dir("img"), file.Item1))) return "すでにアップロードされているファイルです";
			if (file.Item2.Length > 1000000) return "1,000,000バイトを超えたファイルが選択されています";
			return null;
		}

		void Goo()
		{
			if (m_path == "/certify-cgi/login.cgi") {
				if (m_ctx.Request.HttpMethod != "POST") GooLogin("");
				else if (LogIn(Field("uname"), Field("pass"))) Redirect(Field("success"));
				else GooLogin("<p>gooIDまたはログインパス ワードが誤っています。ご確認のうえ、再度ご入力ください。</p>");
			}
			else if (m_path == "/admin/logout") {
				s_sessions.Remove(m_service);
				Page("<p>ログアウトしました</p>");
			}
			else if (!SignedIn) {
				Redirect("http://login.mail.goo.ne.jp/certify-cgi/login.cgi?site=blog.goo.ne.jp&success=" + Uri.EscapeDataString("http://" + m_host + m_path));
			}
			else if (m_path == "/admin/") {
				Page("<p>ようこそ " + Esc(s_id) + " さん</p><a href=\"/admin/imgmanage/\">画像管理</a>");
			}
			else if (m_path == "/admin/imgmanage/") {
				GooImages("");
			}
			else if (m_path == "/admin/imgmanage/upload") {
				List<int> slots = Enumerable.Range(0, 2).Where(i => m_files.ContainsKey("userfile[" + i + "]") && m_files["userfile[" + i + "]"].Item1 != "").ToList();
				string error = slots.Select(i => GooCheck(Field("raw_title[" + i + "]"), m_files["userfile[" + i + "]"])).FirstOrDefault(e => e != null);
				string message = "<iframe src=\"about:blank\"></iframe>";
				if (error != null) {
					message += "<p>" + error + "</p>";
				}
				else {
					foreach (int i in slots) {
						Store(m_files["userfile[" + i + "]"].Item1, m_files["userfile[" + i + "]"].Item2);
						message += "<p>" + (i + 1) + "番目 / 画像の登録が完了しました</p>";
					}
				}
				GooImages(message);
			}
			else if (m_path == "/admin.php" && Field("fid") == "newentry") {
				Page("<h1>記事を書く</h1>" + GooLogout + "<form action=\"/admin.php\"><input type=\"hidden\" name=\"fid\" value=\"list\"></form>" +
					"<form method=\"post\" action=\"/admin.php?fid=entry\">タイトル <input type=\"text\" id=\"title\" name=\"title\">" +
					"<textarea id=\"text\" name=\"text\"></textarea><input type=\"checkbox\" id=\"draft\" name=\"draft\" value=\"1\">下書き" +
					" <input type=\"submit\" value=\"投稿する\"></form>");
			}
			else if (m_path == "/admin.php" && Field("fid") == "entry") {
				SaveArticle(Field("title"), Field("text"), Field("draft") == "1");
			}
			else {
				Articles();
			}
		}
	}
}
