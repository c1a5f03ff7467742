/*
 * Runs a blog login, image upload and posting session in the form's embedded web browser as a
 * state machine whose state is m_nStatus. Event takes an event number from 1 to 10 and calls the
 * matching stNNevMM handler for the current state; most handlers are empty, and states 8 and 13 to
 * 16 handle no event at all. Handlers read or fill the loaded page through Form1.Form1Instance,
 * navigate or run page script, and move on with HlpSetStatus. The main path is 0, 1, 2, 3 and 4
 * for login, then 5 and 10 for each upload, 11, 12, 6, 7 and 9 for the post, and back to 3. In
 * several states event 7 or 10 logs out and returns to state 0.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace bmaker
{
	/// <summary>
	/// Holds only session state; all UI, browser, timer and image work goes through the
	/// Form1.Form1Instance singleton.
	/// </summary>
	class CAmeba
	{
		/// <summary>
		/// Current state, 0 to 16; Event dispatches on it and HlpSetStatus is the only place that
		/// changes it.
		/// </summary>
		int m_nStatus = 0;
		/// <summary>
		/// Number of upload list entries for the current batch, or -1 when no batch is running;
		/// HlpUpload compares m_nList2Count against it and sets it back to -1 once the list is used
		/// up.
		/// </summary>
		int m_nList2Count_max = -1;
		/// <summary>
		/// Index of the next ListBox2 entry HlpUpload will process; st05ev02 resets it to 0 at the
		/// start of each batch.
		/// </summary>
		int m_nList2Count = 0;
		/// <summary>
		/// HTML built by MakeHtmp in st11ev05 and inserted between the two text boxes' contents
		/// when st06ev05 fills the entry body.
		/// </summary>
		string m_strHtml = "";
		public CAmeba()
		{
		}
		/// <summary>
		/// Entry point for every event; a state outside 0 to 16 or an event outside 1 to 10 only
		/// updates the label and the timer and then does nothing.
		/// </summary>
		public void Event(int nEvent)
		{
			// Shows the state and event in zero-padded decimal before dispatch, for example "st-5
			// ev-8", and DoEvents repaints it at once.
			Form1.Form1Instance.Label14 = string.Format("amebaマトリクス st-{0:D} ev-{1:D} ", m_nStatus, nEvent);
			Application.DoEvents();
			// Timer6 is turned off and back on for every incoming event, before the handler runs.
			Form1.Form1Instance.Timer6 = false;
			Form1.Form1Instance.Timer6 = true;

			// Each case tests the event with separate ifs; since a handler can change m_nStatus,
			// the ifs still compare only nEvent, so at most one handler runs per call.
			switch (m_nStatus) 
			{
				case 0:
					if (nEvent == 1) st00ev01();
					if (nEvent == 2) st00ev02();
					if (nEvent == 3) st00ev03();
					if (nEvent == 4) st00ev04();
					if (nEvent == 5) st00ev05();
					if (nEvent == 6) st00ev06();
					if (nEvent == 7) st00ev07();
					if (nEvent == 8) st00ev08();
					if (nEvent == 9) st00ev09();
					if (nEvent == 10) st00ev10();
				    break;
				case 1:
					if (nEvent == 1) st01ev01();
					if (nEvent == 2) st01ev02();
					if (nEvent == 3) st01ev03();
					if (nEvent == 4) st01ev04();
					if (nEvent == 5) st01ev05();
					if (nEvent == 6) st01ev06();
					if (nEvent == 7) st01ev07();
					if (nEvent == 8) st01ev08();
					if (nEvent == 9) st01ev09();
					if (nEvent == 10) st01ev10();
				    break;
				case 2:
					if (nEvent == 1) st02ev01();
					if (nEvent == 2) st02ev02();
					if (nEvent == 3) st02ev03();
					if (nEvent == 4) st02ev04();
					if (nEvent == 5) st02ev05();
					if (nEvent == 6) st02ev06();
					if (nEvent == 7) st02ev07();
					if (nEvent == 8) st02ev08();
					if (nEvent == 9) st02ev09();
					if (nEvent == 10) st02ev10();
				    break;
				case 3:
					if (nEvent == 1) st03ev01();
					if (nEvent == 2) st03ev02();
					if (nEvent == 3) st03ev03();
					if (nEvent == 4) st03ev04();
					if (nEvent == 5) st03ev05();
					if (nEvent == 6) st03ev06();
					if (nEvent == 7) st03ev07();
					if (nEvent == 8) st03ev08();
					if (nEvent == 9) st03ev09();
					if (nEvent == 10) st03ev10();
				    break;
				case 4:
					if (nEvent == 1) st04ev01();
					if (nEvent == 2) st04ev02();
					if (nEvent == 3) st04ev03();
					if (nEvent == 4) st04ev04();
					if (nEvent == 5) st04ev05();
					if (nEvent == 6) st04ev06();
					if (nEvent == 7) st04ev07();
					if (nEvent == 8) st04ev08();
					if (nEvent == 9) st04ev09();
					if (nEvent == 10) st04ev10();
				    break;
				case 5:
					if (nEvent == 1) st05ev01();
					if (nEvent == 2) st05ev02();
					if (nEvent == 3) st05ev03();
					if (nEvent == 4) st05ev04();
					if (nEvent == 5) st05ev05();
					if (nEvent == 6) st05ev06();
					if (nEvent == 7) st05ev07();
					if (nEvent == 8) st05ev08();
					if (nEvent == 9) st05ev09();
					if (nEvent == 10) st05ev10();
				    break;
				case 6:
					if (nEvent == 1) st06ev01();
					if (nEvent == 2) st06ev02();
					if (nEvent == 3) st06ev03();
					if (nEvent == 4) st06ev04();
					if (nEvent == 5) st06ev05();
					if (nEvent == 6) st06ev06();
					if (nEvent == 7) st06ev07();
					if (nEvent == 8) st06ev08();
					if (nEvent == 9) st06ev09();
					if (nEvent == 10) st06ev10();
				    break;
				case 7:
					if (nEvent == 1) st07ev01();
					if (nEvent == 2) st07ev02();
					if (nEvent == 3) st07ev03();
					if (nEvent == 4) st07ev04();
					if (nEvent == 5) st07ev05();
					if (nEvent == 6) st07ev06();
					if (nEvent == 7) st07ev07();
					if (nEvent == 8) st07ev08();
					if (nEvent == 9) st07ev09();
					if (nEvent == 10) st07ev10();
				    break;
				case 8:
					if (nEvent == 1) st08ev01();
					if (nEvent == 2) st08ev02();
					if (nEvent == 3) st08ev03();
					if (nEvent == 4) st08ev04();
					if (nEvent == 5) st08ev05();
					if (nEvent == 6) st08ev06();
					if (nEvent == 7) st08ev07();
					if (nEvent == 8) st08ev08();
					if (nEvent == 9) st08ev09();
					if (nEvent == 10) st08ev10();
				    break;
				case 9:
					if (nEvent == 1) st09ev01();
					if (nEvent == 2) st09ev02();
					if (nEvent == 3) st09ev03();
					if (nEvent == 4) st09ev04();
					if (nEvent == 5) st09ev05();
					if (nEvent == 6) st09ev06();
					if (nEvent == 7) st09ev07();
					if (nEvent == 8) st09ev08();
					if (nEvent == 9) st09ev09();
					if (nEvent == 10) st09ev10();
				    break;
				case 10:
					if (nEvent == 1) st10ev01();
					if (nEvent == 2) st10ev02();
					if (nEvent == 3) st10ev03();
					if (nEvent == 4) st10ev04();
					if (nEvent == 5) st10ev05();
					if (nEvent == 6) st10ev06();
					if (nEvent == 7) st10ev07();
					if (nEvent == 8) st10ev08();
					if (nEvent == 9) st10ev09();
					if (nEvent == 10) st10ev10();
				    break;
				case 11:
					if (nEvent == 1) st11ev01();
					if (nEvent == 2) st11ev02();
					if (nEvent == 3) st11ev03();
					if (nEvent == 4) st11ev04();
					if (nEvent == 5) st11ev05();
					if (nEvent == 6) st11ev06();
					if (nEvent == 7) st11ev07();
					if (nEvent == 8) st11ev08();
					if (nEvent == 9) st11ev09();
					if (nEvent == 10) st11ev10();
				    break;
				case 12:
					if (nEvent == 1) st12ev01();
					if (nEvent == 2) st12ev02();
					if (nEvent == 3) st12ev03();
					if (nEvent == 4) st12ev04();
					if (nEvent == 5) st12ev05();
					if (nEvent == 6) st12ev06();
					if (nEvent == 7) st12ev07();
					if (nEvent == 8) st12ev08();
					if (nEvent == 9) st12ev09();
					if (nEvent == 10) st12ev10();
				    break;
				case 13:
					if (nEvent == 1) st13ev01();
					if (nEvent == 2) st13ev02();
					if (nEvent == 3) st13ev03();
					if (nEvent == 4) st13ev04();
					if (nEvent == 5) st13ev05();
					if (nEvent == 6) st13ev06();
					if (nEvent == 7) st13ev07();
					if (nEvent == 8) st13ev08();
					if (nEvent == 9) st13ev09();
					if (nEvent == 10) st13ev10();
				    break;
				case 14:
					if (nEvent == 1) st14ev01();
					if (nEvent == 2) st14ev02();
					if (nEvent == 3) st14ev03();
					if (nEvent == 4) st14ev04();
					if (nEvent == 5) st14ev05();
					if (nEvent == 6) st14ev06();
					if (nEvent == 7) st14ev07();
					if (nEvent == 8) st14ev08();
					if (nEvent == 9) st14ev09();
					if (nEvent == 10) st14ev10();
				    break;
				case 15:
					if (nEvent == 1) st15ev01();
					if (nEvent == 2) st15ev02();
					if (nEvent == 3) st15ev03();
					if (nEvent == 4) st15ev04();
					if (nEvent == 5) st15ev05();
					if (nEvent == 6) st15ev06();
					if (nEvent == 7) st15ev07();
					if (nEvent == 8) st15ev08();
					if (nEvent == 9) st15ev09();
					if (nEvent == 10) st15ev10();
				    break;
				case 16:
					if (nEvent == 1) st16ev01();
					if (nEvent == 2) st16ev02();
					if (nEvent == 3) st16ev03();
					if (nEvent == 4) st16ev04();
					if (nEvent == 5) st16ev05();
					if (nEvent == 6) st16ev06();
					if (nEvent == 7) st16ev07();
					if (nEvent == 8) st16ev08();
					if (nEvent == 9) st16ev09();
					if (nEvent == 10) st16ev10();
				    break;
			}
			return ;
		}
		/// <summary>
		/// Every state change goes through here so that Form1.EnableDisable sees the new state;
		/// Timer6 stays off while the state and controls are being switched.
		/// </summary>
		void HlpSetStatus(int nStatus)
		{
			Form1.Form1Instance.Timer6 = false;
			m_nStatus = nStatus;
			Form1.Form1Instance.EnableDisable(m_nStatus);
			Form1.Form1Instance.Timer6 = true;
		}
		/// <summary>
		/// Login request in state 0: both text boxes 2 and 3 must be non-empty, otherwise a warning
		/// is shown and the state stays 0.
		/// </summary>
		void st00ev01()
		{
			if (Form1.Form1Instance.TextBoxText2 == "" ||
				Form1.Form1Instance.TextBoxText3 == "") {
				MessageBox.Show("ID、または、パスワードを入力してください。","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// Timer4 is started and event 1 is queued for state 1, whose handler opens the service
			// menu page.
			Form1.Form1Instance.Timer4 = true;
			HlpSetStatus(1);
			Form1.Form1Instance.SetEventQue(1);
			Form1.Form1Instance.Label10 = "ログイン処理中";
		}
		void st00ev02()
		{
		}

		void st00ev03()
		{
		}

		void st00ev04()
		{
		}

		/// <summary>
		/// In state 0 a loaded page that contains ブログ編集メンバー sends the browser to the service menu;
		/// the state itself stays 0.
		/// </summary>
		void st00ev05()
		{
			HtmlDocument document = Form1.Form1Instance.WebBrowser1Document();
			if (document.Body.InnerHtml == null) {
				return;
			}

			Form1.Form1Instance.TextBoxText1 = document.Body.InnerHtml;
			if (document.Body.InnerHtml.IndexOf("ブログ編集メンバー") != -1) {
				Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/srvmenu.do");
			}
		}

		void st00ev06()
		{
		}

		void st00ev07()
		{
		}

		void st00ev08()
		{
		}

		void st00ev09()
		{
		}

		void st00ev10()
		{
		}

		/// <summary>
		/// State 1 only navigates; the outcome is judged in st01ev05 from the page that loads.
		/// </summary>
		void st01ev01()
		{
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/srvmenu.do");
		}

		void st01ev02()
		{
		}

		void st01ev03()
		{
		}

		void st01ev04()
		{
		}

		/// <summary>
		/// Classifies the menu page by its text; the first matching marker wins, and an unmatched
		/// page counts as a connection failure and drops back to state 0.
		/// </summary>
		void st01ev05()
		{
			Form1.Form1Instance.Timer4 = false;
			HtmlDocument document = Form1.Form1Instance.WebBrowser1Document();
			if (document.Body == null) {
				return;
			}
			string strHtml = document.Body.InnerHtml;
			if (strHtml == null) {
				return;
			}
			Form1.Form1Instance.TextBoxText1 = strHtml;
			// The アメーバID marker means a login form was shown, so state 2 is entered and event 1 is
			// queued to fill in the credentials.
			if (strHtml.IndexOf("アメーバID") != -1) {
				HlpSetStatus(2);
				Form1.Form1Instance.SetEventQue(1);
				Form1.Form1Instance.Timer4 = true;
				return;
			}
			// 記事を書く means the session is already logged in, so the image list page is loaded and
			// state 3 waits for it.
			if (strHtml.IndexOf("記事を書く") != -1) {
				Form1.Form1Instance.Timer4 = false;
				Form1.Form1Instance.Label10 = "ログインしました";
				Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/upload/srvimagelist.do");
				Form1.Form1Instance.Timer4 = true;
				HlpSetStatus(3);
				return;
			}
			// A logged-out page returns to state 0 without a message.
			if (strHtml.IndexOf("ログアウトしました") != -1) {
				Form1.Form1Instance.Label10 = "ログアウトしました";
				HlpSetStatus(0);
				return;
			}
			MessageBox.Show("ログイン画面へ接続できません。\nインターネットへの接続ができていない可能性があります。\n01-05-01","Bメーカー",MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			HlpSetStatus(0);
		}

		void st01ev06()
		{
		}

		void st01ev07()
		{
		}

		void st01ev08()
		{
		}

		void st01ev09()
		{
		}

		void st01ev10()
		{
		}

		/// <summary>
		/// Fills the login form from text boxes 2 and 3 by element id and submits the first form on
		/// the page.
		/// </summary>
		void st02ev01()
		{
			HtmlElement element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("user_name");
			// Without a user_name element the state falls back to 1, so the menu can be requested
			// again.
			if (element == null) {
				MessageBox.Show("エラーが発生しました。02-01-01","Bメーカー",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				HlpSetStatus(1);
				return;
			}
			element.InnerText = Form1.Form1Instance.TextBoxText2;
			element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("password");
			element.InnerText = Form1.Form1Instance.TextBoxText3;
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
		}

		void st02ev02()
		{
		}

		void st02ev03()
		{
		}

		void st02ev04()
		{
		}

		/// <summary>
		/// Judges the page that follows the login submit; ログインできない場合 on the page means the
		/// credentials were rejected.
		/// </summary>
		void st02ev05()
		{
			string strLoginError = "ログインできない場合";
			HtmlDocument document = Form1.Form1Instance.WebBrowser1Document();
			if (document.Body == null || document.Body.InnerHtml == null) {
				return;
			}
			Form1.Form1Instance.TextBoxText1 = document.Body.InnerHtml;
			
			// On rejection Timer4 is stopped and the state returns to 0, so a new login needs
			// event 1 again.
			if (document.Body.InnerHtml.IndexOf(strLoginError) != -1) {
				Form1.Form1Instance.Timer4 = false;
				MessageBox.Show("ログインできません。\nIDとパスワードをご確認ください", "Bメーカー",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				HlpSetStatus(0);
				Form1.Form1Instance.Label10 = "ログアウト中";
				return;
			}
			// Any other page turns Timer3 off and back on; st02ev09 then completes the login.
			Form1.Form1Instance.Timer3 = false;
			Form1.Form1Instance.Timer3 = true;
		}

		void st02ev06()
		{
		}

		void st02ev07()
		{
		}

		void st02ev08()
		{
		}

		/// <summary>
		/// Stops both timers, shows the logged-in text and opens the image list page, whose load
		/// st03ev05 judges.
		/// </summary>
		void st02ev09()
		{
			Form1.Form1Instance.Timer3 = false;
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.Label10 = "ログインしました";
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/upload/srvimagelist.do");
			Form1.Form1Instance.Timer4 = true;
			HlpSetStatus(3);
		}

		void st02ev10()
		{
		}

		void st03ev01()
		{
		}

		void st03ev02()
		{
		}

		void st03ev03()
		{
		}

		void st03ev04()
		{
		}

		/// <summary>
		/// Examines the image list page; both checks run, so a page with both markers ends in state
		/// 0 because the second check runs last.
		/// </summary>
		void st03ev05()
		{
			Form1.Form1Instance.Label10 = "投稿準備中です";
			HtmlDocument document = Form1.Form1Instance.WebBrowser1Document();
			Form1.Form1Instance.TextBoxText1 = document.Body.InnerHtml;

			// ２度目（記事を書く、のあと）の場合エラーが発生することがある。
			if (document.Body.InnerHtml.IndexOf("画像の追加") != -1) {
				Form1.Form1Instance.Timer4 = false;
				Form1.Form1Instance.Label10 = "投稿可能です";
				HlpSetStatus(4);
			}
			// アメーバID on this page means the login form came back, so the session is treated as
			// logged out.
			if (document.Body.InnerHtml.IndexOf("アメーバID") != -1) {
				Form1.Form1Instance.Label10 = "ログアウトしました";
				HlpSetStatus(0);
			}
		}

		/// <summary>
		/// Manual logout from state 3; the state is set to 0 right after navigation without waiting
		/// for the logout page.
		/// </summary>
		void st03ev06()
		{
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
		}

		void st03ev07()
		{
		}

		void st03ev08()
		{
		}

		void st03ev09()
		{
		}

		void st03ev10()
		{
		}

		void st04ev01()
		{
		}

		/// <summary>
		/// Starts an upload and post from state 4 after validation; every failed check shows a
		/// warning and stays in state 4.
		/// </summary>
		void st04ev02()
		{
			int nListBox2Items = Form1.Form1Instance.ListBox2ItemsCount;

			// The list must hold 1 to 8 entries; for example 9 dropped files are refused.
			if (nListBox2Items < 1) {
				MessageBox.Show("アップロード画像ファイルを指定(ドロップ)してください", "Bメーカー", 
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			if (nListBox2Items > 8) {
				MessageBox.Show("アップロード画像は最大８ファイルまでです", "Bメーカー", 
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// The value from SetTextBox6 must lie in 380 to 670 inclusive, so 380 and 670 pass and
			// 379 fails.
			int nSize = Form1.Form1Instance.SetTextBox6();
			if (nSize < 380 || nSize > 670) {
				MessageBox.Show ("380～670の範囲を設定してください", "Bメーカー", 
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// Only after all checks pass does it call SetImm, enter state 5 and queue event 2,
			// which st05ev02 handles.
			Form1.Form1Instance.SetImm();
			HlpSetStatus(5);
			Form1.Form1Instance.SetEventQue(2);
			Form1.Form1Instance.Label10 = "画像アップロード準備中（このまましばらくお待ちください）";

		}

		void st04ev03()
		{
		}

		void st04ev04()
		{
		}

		void st04ev05()
		{
		}

		void st04ev06()
		{
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
		}

		void st04ev07()
		{
		}

		void st04ev08()
		{
		}

		void st04ev09()
		{
		}

		void st04ev10()
		{
		}

		void st05ev01()
		{
		}


		/// <summary>
		/// Starts a batch over every ListBox2 entry; the flag must be 1 before HlpUpload, which
		/// returns at once when the flag is anything else.
		/// </summary>
		void st05ev02()
		{
			// アップロード画像を選択 -> ８回
			Form1.Form1Instance.m_nUpFileSet = 1;	// 必ず最初に設定
			// The counter starts at 0 and the limit is the list size, so a list of 3 entries is
			// processed at indexes 0, 1 and 2.
			m_nList2Count = 0;
			m_nList2Count_max = Form1.Form1Instance.ListBox2ItemsCount;

			if (m_nList2Count < 0)
				return ;
			// Timer4 is turned off before the first item is prepared.
			Form1.Form1Instance.Timer4 = false;
			HlpUpload ();
		}

		void st05ev03()
		{
		}

		void st05ev04()
		{
		}

		/// <summary>
		/// Judges the page after an image submit; each of the three error markers aborts the whole
		/// run.
		/// </summary>
		void st05ev05()
		{
			Form1.Form1Instance.Timer4 = false;
			HtmlDocument document = Form1.Form1Instance.WebBrowser1Document();
			Form1.Form1Instance.TextBoxText1 = document.Body.InnerHtml;
			// On a failed transfer the session logs out, the registry key-in type is toggled and
			// the application is closed so the next start uses the other setting.
			if (document.Body.InnerHtml.IndexOf("画像を選択してください") != -1 ||
				document.Body.InnerHtml.IndexOf("失敗") != -1 ||
				document.Body.InnerHtml.IndexOf("保存できません") != -1) {
				Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
				HlpSetStatus(0);
				Form1.Form1Instance.Label10 = "ログアウトしました";
				// Toggle rule: 0 becomes 1 and every other value becomes 0.
				if (Form1.Form1Instance.GetRegKeyInType() == 0) {
					Form1.Form1Instance.SetRegKeyInType(1);
				}
				else {
					Form1.Form1Instance.SetRegKeyInType(0);
				}
				MessageBox.Show("画像転送に失敗しました。\n現在の設定を変更しましたので一度終了した後再実行してみてください。\n05-05-01","Bメーカー",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				Form1.Form1Instance.APClose();		// おそらく１度目はここにくるだろう・・・
				return;
			}
			// HlpUpload returns false only once every entry has been used, so image list loading
			// and state 11 start the posting step; while entries remain it prepares the next one
			// and the state stays 5.
			if (HlpUpload() == false) {
				Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/upload/srvimagelist.do");
				Form1.Form1Instance.Timer4 = true;
				HlpSetStatus(11);
			}
		}

		void st05ev06()
		{
		}

		/// <summary>
		/// Logs out after the no-response event in state 5, with the same steps the other states
		/// use.
		/// </summary>
		void st05ev07()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n05-07-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
}

		void st05ev08()
		{
			// The quality starts at 100 and drops by 5 on each pass until the converted file is
			// under 500000 bytes, or until quality 0, the lowest, whose file is sent whatever its
			// size. For example, 100 gives 620000 bytes, 95 gives 540000 and 90
			// gives 480000, which stops the loop at 90. The label reports the quality about to be
			// tried. DoEvents keeps the window responsive between conversions.
			long nQuality = 100;
			for (;;) {
				Form1.Form1Instance.CnvImg(nQuality);
				FileInfo fi = new FileInfo(Form1.Form1Instance.m_strOutputFname2);
				Form1.Form1Instance.TextBoxText1 = string.Format("file size: {0:D} 品質: {1:D}", fi.Length, nQuality);
				if (fi.Length < 500000 || nQuality <= 0)
					break;
				nQuality = nQuality - 5;
				Form1.Form1Instance.Label10 = "画像を" + nQuality.ToString() + "%に圧縮中（このまましばらくお待ちください）";
				Application.DoEvents();
			}
			// The compressed file m_strOutputFname2 goes into the second file slot, next to the
			// file HlpUpload put into slot 0.
			string fname = Form1.Form1Instance.m_strOutputFname2;
			// ファイル選択ボタン
			HtmlElement element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("image_file[1]");
			// The file input is focused so KeyIn can type the path into it; its value is not set
			// through the DOM.
			element.Focus();
			Form1.Form1Instance.KeyIn(fname, fname.Length);
			// タイトルも入力しておく
			element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("image_title[1]");
			element.InnerText = Path.GetFileName(fname);
			// The flag is set to 1 again so that the next HlpUpload call, made from st05ev05, will
			// process the following list entry.
			Form1.Form1Instance.m_nUpFileSet = 1;			// エラーになるかも、しれないので
			Form1.Form1Instance.Timer1 = true;
			// State 10 waits for event 8 to submit the form; event 5 there returns to state 5.
			HlpSetStatus(10);
		}

		void st05ev09()
		{
		}

		/// <summary>
		/// Same failure handling as in st05ev05: log out, toggle the key-in type, warn and close
		/// the application.
		/// </summary>
		void st05ev10()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			if (Form1.Form1Instance.GetRegKeyInType() == 0) {
				Form1.Form1Instance.SetRegKeyInType(1);
			}
			else {
				Form1.Form1Instance.SetRegKeyInType(0);
			}
			MessageBox.Show("画像転送に失敗しました。\n現在の設定を変更しましたので一度終了した後再実行してみてください。\n05-10-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			Form1.Form1Instance.APClose();		// おそらく１度目はここにくるだろう・・・
		}

		void st06ev01()
		{
		}

		void st06ev02()
		{
		}

		void st06ev03()
		{
		}

		void st06ev04()
		{
		}

		/// <summary>
		/// Fills the new entry form once the page contains HTMLタグを表示; any other page leaves state 6
		/// unchanged.
		/// </summary>
		void st06ev05()
		{
			HtmlDocument document = Form1.Form1Instance.WebBrowser1Document();
			if (document.Body == null) {
				return;
			}

			Form1.Form1Instance.TextBoxText1 = document.Body.InnerHtml;

			if (document.Body.InnerHtml.IndexOf("HTMLタグを表示") != -1) {
				Form1.Form1Instance.Timer4 = false;
				HtmlElement element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("entry_title");
				// An empty title text box gives the title 無題 in place of an empty title.
				if (Form1.Form1Instance.TextBoxText5 == "") {
					element.InnerText = "無題";
				}
				else {
					element.InnerText = Form1.Form1Instance.TextBoxText5;
				}
				element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("entry_text");
				// The body is text box 4, then the generated HTML from st11ev05, then text box 7,
				// in that order.
				element.InnerText = Form1.Form1Instance.TextBoxText4 + m_strHtml;
				element.InnerText += Form1.Form1Instance.TextBoxText7;
				Form1.Form1Instance.Timer4 = true;
				HlpSetStatus(7);
			}
		}

		void st06ev06()
		{
		}

		/// <summary>
		/// No-response logout from state 6; st06ev10 does the same with its own message code.
		/// </summary>
		void st06ev07()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n06-07-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		void st06ev08()
		{
		}

		void st06ev09()
		{
		}

		void st06ev10()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n06-10-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		void st07ev01()
		{
		}

		void st07ev02()
		{
		}

		void st07ev03()
		{
		}

		void st07ev04()
		{
		}

		/// <summary>
		/// In state 7 a loaded page only turns Timer3 on; saving happens on event 9.
		/// </summary>
		void st07ev05()
		{
			Form1.Form1Instance.Timer3 = true;
		}

		void st07ev06()
		{
		}

		void st07ev07()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n07-07-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

		}

		void st07ev08()
		{
		}

		/// <summary>
		/// Saves through the page's changeSave script: the draft action when check box 4 is
		/// checked, otherwise the publish action.
		/// </summary>
		void st07ev09()
		{
			Form1.Form1Instance.Timer3 = false;
			if (Form1.Form1Instance.CheckBox4Checked == true) {
				Form1.Form1Instance.WebBrowser1JavaScript("changeSave('savedraft','/ucs/entry/srventryinsertdraft.do', '1')");
			}
			else {
				Form1.Form1Instance.WebBrowser1JavaScript("changeSave('saveentry','/ucs/entry/srventryinsertend0.do', '0')");
			}
			// Timer3 is turned off around the script call and on again, and state 9 handles event
			// 9 next.
			Form1.Form1Instance.Timer3 = true;
			HlpSetStatus(9);
		}

		void st07ev10()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n07-10-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		/// <summary>
		/// State 8 is never set by any handler here and handles no events.
		/// </summary>
		void st08ev01()
		{
		}

		void st08ev02()
		{
		}

		void st08ev03()
		{
		}

		void st08ev04()
		{
		}

		void st08ev05()
		{
		}

		void st08ev06()
		{
		}

		void st08ev07()
		{
		}

		void st08ev08()
		{
		}

		void st08ev09()
		{
		}

		void st08ev10()
		{
		}

		void st09ev01()
		{
		}

		void st09ev02()
		{
		}

		void st09ev03()
		{
		}

		void st09ev04()
		{
		}

		void st09ev05()
		{
		}

		void st09ev06()
		{
		}

		void st09ev07()
		{
		}

		void st09ev08()
		{
		}

		/// <summary>
		/// After the save, Form2 is shown modally, so the rest runs only once that dialog closes.
		/// </summary>
		void st09ev09()
		{
			Form1.Form1Instance.Timer3 = false;
			Form1.Form1Instance.Form2ShowDialog();
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.Label10 = "投稿後処理中";
			// Reopening the image list and entering state 3 leads through st03ev05 back to state
			// 4, ready for the next post.
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/upload/srvimagelist.do");
			Form1.Form1Instance.Timer4 = true;
			HlpSetStatus(3);
		}

		void st09ev10()
		{
		}

		void st10ev01()
		{
		}

		void st10ev02()
		{
		}

		void st10ev03()
		{
		}

		void st10ev04()
		{
		}

		/// <summary>
		/// Event 5 in state 10 returns to state 5, where st05ev05 checks the upload result.
		/// </summary>
		void st10ev05()
		{
			HlpSetStatus(5);
		}

		void st10ev06()
		{
		}

		void st10ev07()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n10-07-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
	}

		/// <summary>
		/// Submits the two-slot upload form; focus moves to the third title field before the first
		/// form is submitted.
		/// </summary>
		void st10ev08()
		{
			HtmlElement element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("image_title[2]");
			element.Focus();
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
			Form1.Form1Instance.Label10 = "画像アップロード中（このまましばらくお待ちください）";
		}

		void st10ev09()
		{
		}

		void st10ev10()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n10-10-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		void st11ev01()
		{
		}

		void st11ev02()
		{
		}

		void st11ev03()
		{
		}

		void st11ev04()
		{
		}

		/// <summary>
		/// Builds the entry HTML before opening the new entry page, so m_strHtml is ready when
		/// st06ev05 fills the form.
		/// </summary>
		void st11ev05()
		{
			m_strHtml = Form1.Form1Instance.MakeHtmp();
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/entry/srventryinsertinput.do");
			Form1.Form1Instance.Label10 = "投稿中（投稿が完了しましたら記事一覧が表示されます）";
			// State 12 waits for the page load and then passes to state 6.
			HlpSetStatus(12);
		}

		void st11ev06()
		{
					}

		void st11ev07()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n11-07-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		void st11ev08()
		{
		}

		void st11ev09()
		{
								}

		void st11ev10()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n11-10-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

		}

		void st12ev01()
		{
		}

		void st12ev02()
		{
		}

		void st12ev03()
		{
		}

		void st12ev04()
		{
		}

		/// <summary>
		/// Only moves to state 6; the form filling is done in st06ev05 on the next event 5.
		/// </summary>
		void st12ev05()
		{
			HlpSetStatus(6);
		}

		void st12ev06()
		{
		}

		void st12ev07()
		{
		}

		void st12ev08()
		{
		}

		void st12ev09()
		{
		}

		void st12ev10()
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog.ameba.jp/ucs/logout.do");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n12-10-01","Bメーカー",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

		}
		/// <summary>
		/// States 13 to 16 are never entered by any handler here and handle no events.
		/// </summary>
		void st13ev01()
		{
		}

		void st13ev02()
		{
		}

		void st13ev03()
		{
		}

		void st13ev04()
		{
		}

		void st13ev05()
		{
		}

		void st13ev06()
		{
		}

		void st13ev07()
		{
		}

		void st13ev08()
		{
		}

		void st13ev09()
		{
		}

		void st13ev10()
		{
		}

		void st14ev01()
		{
		}

		void st14ev02()
		{
		}

		void st14ev03()
		{
		}

		void st14ev04()
		{
		}

		void st14ev05()
		{
		}

		void st14ev06()
		{
		}

		void st14ev07()
		{
		}

		void st14ev08()
		{
		}

		void st14ev09()
		{
		}

		void st14ev10()
		{
		}

		void st15ev01()
		{
		}

		void st15ev02()
		{
		}

		void st15ev03()
		{
		}

		void st15ev04()
		{
		}

		void st15ev05()
		{
		}

		void st15ev06()
		{
		}

		void st15ev07()
		{
		}

		void st15ev08()
		{
		}

		void st15ev09()
		{
		}

		void st15ev10()
		{
		}
		void st16ev01()
		{
		}

		void st16ev02()
		{
		}

		void st16ev03()
		{
		}

		void st16ev04()
		{
		}

		void st16ev05()
		{
		}

		void st16ev06()
		{
		}

		void st16ev07()
		{
		}

		void st16ev08()
		{
		}

		void st16ev09()
		{
		}

		void st16ev10()
		{
		}

		
		// Private
		bool HlpUpload()
		{
			// Unless the flag is exactly 1 nothing is done and true is returned, so the caller
			// stays in state 5.
			if (Form1.Form1Instance.m_nUpFileSet != 1) {
				return true;
			}
			// Clearing the flag first means that a second call without a new set to 1 does
			// nothing.
			Form1.Form1Instance.m_nUpFileSet = 0;
			// Output files of the previous entry are deleted before a new one is made; a null name
			// is skipped.
			var fname = Form1.Form1Instance.m_strOutputFname;
			if (fname != null) {
				File.Delete(fname);
			}
			fname = Form1.Form1Instance.m_strOutputFname2;
			if (fname != null) {
				File.Delete(fname);
			}
			// Once the counter reaches the limit the batch ends: the limit goes back to -1 and
			// false is returned, as with 3 entries on the fourth call.
			if (m_nList2Count >= m_nList2Count_max) {
				m_nList2Count_max = -1;
				return false;
			}
			Form1.Form1Instance.Label10 = "アップロード画像作成中（このまましばらくお待ちください）";
			// Selecting the entry makes ListBox2Text return its text, which becomes the input file
			// name.
			Form1.Form1Instance.ListBox2SelectedIndex = m_nList2Count;
			m_nList2Count = m_nList2Count + 1;

			Form1.Form1Instance.m_strInputFname = Form1.Form1Instance.ListBox2Text;
			Form1.Form1Instance.SetOutParam();
			// Runs the page's changeDispaly script, as spelled, with moreUploadImageForm and none,
			// before the image is made.
			Form1.Form1Instance.WebBrowser1JavaScript("changeDispaly('moreUploadImageForm', 'none')");
			Form1.Form1Instance.MakeImg();

			// MakeImg is expected to leave the new file name in m_strOutputFname, which is read
			// only after that call.
			string strOutputFname = Form1.Form1Instance.m_strOutputFname;
			// タイトルも入力しておく
			HtmlElement element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("image_title[0]");
			element.InnerText = Path.GetFileName(strOutputFname);
			// ファイル選択ボタン
			element = Form1.Form1Instance.WebBrowser1DocumentGetElementById("image_file[0]");
			element.Focus();
			// KeyIn types the path into the focused first file input, with its length passed
			// along.
			Form1.Form1Instance.KeyIn(strOutputFname, strOutputFname.Length);
			// Timer1 is turned on after the path is typed, and true reports that an entry was
			// prepared.
			Form1.Form1Instance.Timer1 = true;
			return true;
		}
	}
}
