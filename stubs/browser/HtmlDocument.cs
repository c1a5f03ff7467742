// Stand-in for IE's HtmlDocument, HtmlElement and HtmlElementCollection, compiled only on builds
// that are not Windows (see WebBrowser.cs): the page parsed into elements whose attributes keep
// their order, with the page's scripts run in Jint and `document` bound to the HtmlDocument.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace bmaker
{
	public class HtmlDocument
	{
		static readonly Regex s_token = new Regex(
			@"<!--.*?-->|<(script|style|textarea)\b([^>]*)>(.*?)</\1\s*>|</([a-zA-Z0-9]+)\s*>|" +
			@"<([a-zA-Z][a-zA-Z0-9]*)((?:\s+[^\s=>/]+(?:\s*=\s*(?:""[^""]*""|'[^']*'|[^\s>]+))?)*)\s*(/?)>|<![^>]*>|[^<]+|<",
			RegexOptions.Singleline | RegexOptions.IgnoreCase);
		internal static readonly string[] s_void = { "input", "br", "img", "meta", "link", "hr" };
		internal readonly WebBrowser Browser;
		internal readonly Uri Url;
		internal HtmlElement Focused;
		readonly HtmlElement m_root;
		readonly Jint.Engine m_engine = new Jint.Engine();

		internal HtmlDocument(WebBrowser browser, Uri url, string html)
		{
			Browser = browser;
			Url = url;
			m_root = new HtmlElement(this, "#document");
			HtmlElement current = m_root;
			foreach (Match m in s_token.Matches(html)) {
				if (m.Groups[1].Success) {
					HtmlElement raw = current.Append(new HtmlElement(this, m.Groups[1].Value.ToLower(), m.Groups[2].Value));
					raw.Append(new HtmlElement(this, null) { m_strText = raw.TagName == "textarea" ? WebUtility.HtmlDecode(m.Groups[3].Value) : m.Groups[3].Value });
				}
				else if (m.Groups[4].Success) {
					HtmlElement open = current.Ancestors(true).FirstOrDefault(a => a.TagName == m.Groups[4].Value.ToLower());
					if (open != null && open != m_root) current = open.Parent;
				}
				else if (m.Groups[5].Success) {
					HtmlElement element = current.Append(new HtmlElement(this, m.Groups[5].Value.ToLower(), m.Groups[6].Value));
					if (m.Groups[7].Value == "" && !s_void.Contains(element.TagName)) current = element;
				}
				else if (!m.Value.StartsWith("<!")) {
					current.Append(new HtmlElement(this, null) { m_strText = WebUtility.HtmlDecode(m.Value) });
				}
			}
			m_engine.SetValue("document", this);
			// Scripts see document as this class, so they call its .NET members such as
			// GetElementById, not the browser DOM's getElementById as in IE.
			foreach (HtmlElement script in All.Where(e => e.TagName == "script").ToList()) {
				Run(script.InnerText);
			}
		}

		internal void Run(string code)
		{
			try {
				m_engine.Execute(code);
			}
			catch (Exception e) {
				Console.Error.WriteLine("script error: " + e.Message);
			}
		}

		public HtmlElement Body { get { return All.FirstOrDefault(e => e.TagName == "body") ?? m_root; } }
		public HtmlElementCollection All { get { return new HtmlElementCollection(m_root.Descendants()); } }
		public HtmlElementCollection Forms { get { return new HtmlElementCollection(All.Where(e => e.TagName == "form")); } }
		public HtmlElement GetElementById(string id) { return All.FirstOrDefault(e => e.GetAttribute("id") == id); }
	}

	public class HtmlElement
	{
		static readonly Regex s_attr = new Regex(@"([^\s=>/]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");
		static readonly string[] s_block = { "br", "p", "div", "h1", "h2", "h3", "li", "tr", "form", "table" };
		readonly HtmlDocument m_doc;
		internal readonly string TagName;	// null for a text node
		internal string m_strText;
		internal HtmlElement Parent;
		readonly List<string[]> m_attrs = new List<string[]>();
		readonly List<HtmlElement> m_children = new List<HtmlElement>();

		internal HtmlElement(HtmlDocument doc, string tagName, string attrs = "")
		{
			m_doc = doc;
			TagName = tagName;
			foreach (Match m in s_attr.Matches(attrs)) {
				string value = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Success ? m.Groups[4].Value : null;
				m_attrs.Add(new[] { m.Groups[1].Value.ToLower(), value == null ? null : WebUtility.HtmlDecode(value) });
			}
		}

		internal HtmlElement Append(HtmlElement child)
		{
			child.Parent = this;
			m_children.Add(child);
			return child;
		}

		internal IEnumerable<HtmlElement> Descendants()
		{
			return m_children.Where(c => c.TagName != null).SelectMany(c => new[] { c }.Concat(c.Descendants()));
		}

		internal IEnumerable<HtmlElement> Ancestors(bool self = false)
		{
			for (HtmlElement e = self ? this : Parent; e != null; e = e.Parent) yield return e;
		}

		internal bool IsCheckable { get { return TagName == "input" && (GetAttribute("type") == "checkbox" || GetAttribute("type") == "radio"); } }

		internal string Value { get { return TagName == "textarea" ? InnerText : GetAttribute("value"); } }

		internal static string Escape(string s, bool attribute)
		{
			s = s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
			return attribute ? s.Replace("\"", "&quot;") : s;
		}

		public string InnerText
		{
			get { return TagName == null ? m_strText : string.Concat(m_children.Select(c => c.InnerText)); }
			set {
				if (TagName == "input") {
					SetAttribute("value", value);
					return;
				}
				m_children.Clear();
				Append(new HtmlElement(m_doc, null) { m_strText = value });
			}
		}

		public string OuterText
		{
			get {
				if (TagName == null) return m_strText;
				if (TagName == "script" || TagName == "style") return "";
				return (s_block.Contains(TagName) ? "\n" : "") + string.Concat(m_children.Select(c => c.OuterText));
			}
		}

		public string InnerHtml
		{
			get {
				bool raw = TagName == "script" || TagName == "style";
				return string.Concat(m_children.Select(c => c.TagName == null ? (raw ? c.m_strText : Escape(c.m_strText, false)) : c.OuterHtml));
			}
		}

		public string OuterHtml
		{
			get {
				StringBuilder sb = new StringBuilder("<" + TagName);
				foreach (string[] attr in m_attrs) {
					sb.Append(" " + attr[0] + (attr[1] == null ? "" : "=\"" + Escape(attr[1], true) + "\""));
				}
				sb.Append(">");
				if (HtmlDocument.s_void.Contains(TagName)) return sb.ToString();
				return sb + InnerHtml + "</" + TagName + ">";
			}
		}

		public string GetAttribute(string name)
		{
			string[] attr = m_attrs.FirstOrDefault(a => a[0] == name.ToLower());
			if (name.ToLower() == "checked") return attr != null ? "True" : "False";
			return attr?[1] ?? "";
		}

		public void SetAttribute(string name, string value)
		{
			name = name.ToLower();
			m_attrs.RemoveAll(a => a[0] == name && name == "checked");
			if (name == "checked") {
				if (value.ToLower() != "true" && value.ToLower() != "checked") return;
				if (GetAttribute("type") == "radio") {
					foreach (HtmlElement other in m_doc.All.GetElementsByName(GetAttribute("name"))) other.m_attrs.RemoveAll(a => a[0] == "checked");
				}
				m_attrs.Add(new[] { "checked", null });
				return;
			}
			string[] attr = m_attrs.FirstOrDefault(a => a[0] == name);
			if (attr != null) attr[1] = value;
			else m_attrs.Add(new[] { name, value });
		}

		public void Focus()
		{
			m_doc.Focused = this;
			m_doc.Browser.Focus();
		}

		public object InvokeMember(string name)
		{
			// Only "submit", and "click" on a checkbox or radio, do anything here, and the result
			// is always null. In the WinForms control, InvokeMember calls any DOM method by name,
			// so "click" on a button or link also acts.
			if (name == "submit") {
				m_doc.Browser.Submit(this);
			}
			else if (name == "click" && IsCheckable) {
				SetAttribute("checked", GetAttribute("checked") == "True" ? "false" : "true");
			}
			return null;
		}
	}

	public class HtmlElementCollection : IEnumerable<HtmlElement>
	{
		readonly List<HtmlElement> m_list;
		internal HtmlElementCollection(IEnumerable<HtmlElement> elements) { m_list = elements.ToList(); }
		public int Count { get { return m_list.Count; } }
		public HtmlElement this[int index] { get { return m_list[index]; } }
		public HtmlElementCollection GetElementsByName(string name) { return new HtmlElementCollection(m_list.Where(e => e.GetAttribute("name") == name)); }
		public IEnumerator<HtmlElement> GetEnumerator() { return m_list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
