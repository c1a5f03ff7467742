/*
 * Runs a login, image-upload and blog-post sequence as a state machine that steers a browser
 * control on the main form. The form passes numbered events into Event, which calls the handler
 * for the current state and event. Each handler reads the loaded page, fills and submits its
 * forms, and moves to the next state. State 0 is logged out; states 1 to 3 log in and open the
 * upload page; state 4 waits for the user; states 5 and 8 upload images one by one; states 6 and 7
 * fill in and submit the post. All screen, browser, timer and file work goes through the shared
 * Form1.Form1Instance.
 */
using System;
using System.Windows.Forms;
using System.IO;


namespace bmaker
{
	/// <summary>
	/// Holds the current state, the upload progress over the image list and the post HTML built
	/// after the last upload, so one instance must live across every event in a session.
	/// </summary>
	internal class CFc2
	{
		/// <summary>
		/// Current state, 0 to 11; only HlpSetStatus changes it, so the form's control enabling
		/// stays in step.
		/// </summary>
		private int m_nStatus;
		/// <summary>
		/// Index of the next image list entry for HlpUpload to process; st05ev02 sets it to 0 and
		/// HlpUpload adds one per image.
		/// </summary>
		private int m_nList2Count;
		/// <summary>
		/// Number of list entries in this upload run; HlpUpload sets it back to -1 once the counter
		/// reaches it, marking the run finished.
		/// </summary>
		private int m_nList2Count_max = -1;
		/// <summary>
		/// Image HTML that MakeHtmp returns after the last upload; st06ev05 puts it between the two
		/// user text boxes in the post body.
		/// </summary>
		private string m_strHtml = "";
		public CFc2()
		{
		}

		/// <summary>
		/// Dispatches one event to the handler for the current state, such as state 4 with event 2
		/// calling st04ev02. A state above 11 or an event outside 1 to 10 matches nothing and is
		/// ignored. Most handlers are empty, so an event that does not fit the state has no effect.
		/// </summary>
		public void Event(int nEvent)
		{
			// Shows the state, event and time on a status label, then DoEvents lets the label
			// repaint before the handler runs, which may block on a message box or dialog.
			Form1.Form1Instance.Label14 = string.Format("fc2マトリクス st-{0:D} ev-{1:D} {2:s}", m_nStatus, nEvent, DateTime.Now);
			Application.DoEvents();
			// Turning Timer6 off and on again restarts its interval, so each event resets that
			// timer.
			Form1.Form1Instance.Timer6 = false;
			Form1.Form1Instance.Timer6 = true;

			switch (m_nStatus)
			{
				case 0: // UnInit
					if (nEvent == 1) st00ev01();	// ログインボタン押下（メイン画面）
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
					if (nEvent == 1) st02ev01();	// ログイン情報設定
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
					if (nEvent == 1) st03ev01();	// 記事管理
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
					if (nEvent == 1) st04ev01();	// 記事投稿押下（メイン画面）
					if (nEvent == 2) st04ev02();	// 記事投稿押下イベント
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
					if (nEvent == 2) st05ev02();	// 画像転送開始
					if (nEvent == 3) st05ev03();
					if (nEvent == 4) st05ev04();
					if (nEvent == 5) st05ev05();
					if (nEvent == 6) st05ev06();
					if (nEvent == 7) st05ev07();	// webBrowser1 OnDocumentCompleteEvent 発生イベント
					if (nEvent == 8) st05ev08();
					if (nEvent == 9) st05ev09();
					if (nEvent == 10) st05ev10();
					break;
				case 6:
					if (nEvent == 1) st06ev01();
					if (nEvent == 2) st06ev02();
					if (nEvent == 3) st06ev03();
					if (nEvent == 4) st06ev04();
					if (nEvent == 5) st06ev05();	// 記事投稿画面のロードが完了したとき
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
					if (nEvent == 5) st07ev05();	// 投稿成功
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
					if (nEvent == 5) st10ev05();	// forms invoke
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
					if (nEvent == 5) st11ev05();	// キーイン完了
					if (nEvent == 6) st11ev06();
					if (nEvent == 7) st11ev07();
					if (nEvent == 8) st11ev08();
					if (nEvent == 9) st11ev09();
					if (nEvent == 10) st11ev10();
					break;
			}
		} //Event

		/// <summary>
		/// Stops Timer6 while the state changes and EnableDisable updates the controls for the new
		/// state, then starts it again, which also restarts its interval.
		/// </summary>
		private void HlpSetStatus(int nStatus)
		{
			Form1.Form1Instance.Timer6 = false;
			m_nStatus = nStatus;
			Form1.Form1Instance.EnableDisable(m_nStatus);
			Form1.Form1Instance.Timer6 = true;
		}
		//-------------------------------UnInit
		private void st00ev01()		// ログインボタン押下
		{
			// Logs in only when both the ID and password boxes hold text; otherwise it warns and
			// stays in state 0.
			if (Form1.Form1Instance.TextBoxText2 == "" || Form1.Form1Instance.TextBoxText3 == "")
			{
				MessageBox.Show("ID、または、パスワードを入力してください。", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Queued event 1 reaches the new state 1, so st01ev01 runs next and loads the blog top
			// page.
			Form1.Form1Instance.Timer4 = true;
			HlpSetStatus(1);
			Form1.Form1Instance.SetEventQue(1);
			Form1.Form1Instance.Label10 = "ログイン処理中";
		}
		private void st00ev02() { return; }
		private void st00ev03() { return; }
		private void st00ev04() { return; }
		private void st00ev05() { return; }
		private void st00ev06() { return; }
		private void st00ev07() { return; }
		private void st00ev08() { return; }
		private void st00ev09() { return; }
		private void st00ev10() { return; }
		//-------------------------------
		private void st01ev01() // fc2ブログトップ画面のロードを指示
		{
			Form1.Form1Instance.WebBrowser1Url("http://blog.fc2.com/");
			return;
		}
		private void st01ev02() { return; }
		private void st01ev03() { return; }
		private void st01ev04() { return; }
		private void st01ev05()	// トップ画面の取得完了
		{
			string strHtml;

            // Runs when the top page finishes loading. The body text decides the next step: a
            // login form goes to state 2, a logged-out notice goes to state 0, and a welcome text
            // opens the upload page in state 3.
            Form1.Form1Instance.Timer4 = false;
			HtmlDocument htmlDocument1 = Form1.Form1Instance.WebBrowser1Document();
            // An empty body means the page is not ready yet; returning keeps state 1 so a later
            // load event can try again.
            if (htmlDocument1.Body == null)
                return;

            strHtml = htmlDocument1.Body.InnerHtml;
			if (strHtml == null)
				return;
			Form1.Form1Instance.TextBoxText1 = strHtml;

            // A login form on the page moves to state 2, and queued event 1 runs st02ev01 to fill
            // it in.
            if (strHtml.IndexOf("ID or メールアドレス") != -1)
			{
				HlpSetStatus(2);
				Form1.Form1Instance.SetEventQue(1);
				Form1.Form1Instance.Timer4 = true;
				return;
			}
			if (strHtml.IndexOf("ログインして下さい") != -1)
			{
				Form1.Form1Instance.Label10 = "ログアウトしました";
				HlpSetStatus(0);
				return;
			}
			if (htmlDocument1.Body.InnerHtml.IndexOf("ようこそ") != -1)
			{
				Form1.Form1Instance.Timer4 = false;
				Form1.Form1Instance.Label10 = "ログインしました";
				Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=control&process=upload");
				Form1.Form1Instance.Timer4 = true;
				HlpSetStatus(3);
				return;
			}
		} //st01ev05

		private void st01ev06() { return; }
		/// <summary>
		/// Timeout and completion events in state 1 both end the attempt in state 0. The code in
		/// each message is the state, the event and a sequence number.
		/// </summary>
		private void st01ev07() // タイムアウト
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.Label10 = "ログアウト中";
			HlpSetStatus(0);
			MessageBox.Show("エラーが発生しました。\n01-07-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void st01ev08() { return; }
		private void st01ev09() // 完了
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.Label10 = "ログアウト中";
			HlpSetStatus(0);
			MessageBox.Show("エラーが発生しました。\n01-09-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void st01ev10() { return; }
		//-----------------------------
		private void st02ev01()	// ログイン情報設定
		{
			HtmlElement htmlElement;

			// Finds the form fields by the ids "id" and "pass" and copies the user's ID and
			// password into them. A missing ID field drops back to state 1 instead of state 0.
			htmlElement = Form1.Form1Instance.WebBrowser1DocumentGetElementById("id");
			if (htmlElement == null)
			{
				MessageBox.Show("エラーが発生しました。02-01-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				HlpSetStatus(1);
				return;
			}
			htmlElement.InnerText = Form1.Form1Instance.TextBoxText2;
			htmlElement = Form1.Form1Instance.WebBrowser1DocumentGetElementById("pass");
			htmlElement.InnerText = Form1.Form1Instance.TextBoxText3;
			// Submits the first form on the page; st02ev05 checks the result when the next page
			// loads.
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
		} //st02ev01
		private void st02ev02() { return; }
		private void st02ev03() { return; }
		private void st02ev04() { return; }
		private void st02ev05()	// ログイン情報送信完了
		{
			// After the login form is sent, the error text returns to state 0 with a warning, and
			// upload-page text opens the upload page in state 3. Any other page leaves state 2 as
			// it is.
			string strNG = "ログインＩＤもしくはパスワードが異なります";

			HtmlDocument htmlDocument1;
			htmlDocument1 = Form1.Form1Instance.WebBrowser1Document();
			if (htmlDocument1.Body == null)
				return;
			Form1.Form1Instance.TextBoxText1 = htmlDocument1.Body.InnerHtml;
				if (htmlDocument1.Body.InnerHtml.IndexOf(strNG) != -1)
				{
					Form1.Form1Instance.Timer4 = false;
					MessageBox.Show(strNG, "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					HlpSetStatus(0);
					Form1.Form1Instance.Label10 = "ログアウト中";
					return;
				}

			if (htmlDocument1.Body.InnerHtml.IndexOf("ファイルアップロード") != -1)
			{
				Form1.Form1Instance.Timer4 = false;
				Form1.Form1Instance.Label10 = "ログインしました";
				Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=control&process=upload");
				Form1.Form1Instance.Timer4 = true;
				HlpSetStatus(3);
				return;
			}
		} //st02ev05
		private void	st02ev06() { return; }
		private void	st02ev07()	// タイムアウト
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.Label10 = "ログアウト中";
			HlpSetStatus(0);
			MessageBox.Show("エラーが発生しました。\n02-07-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void	st02ev08() { return; }
		private void	st02ev09() // 完了
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.Label10 = "ログアウト中";
			HlpSetStatus(0);
			MessageBox.Show("エラーが発生しました。\n02-09-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void st02ev10() { return; }
		//-----------------------------------記事管理画面
		private void st03ev01() // 記事投稿画面指示受取
		{
			return;
		}
		private void st03ev02() { return; }
		private void st03ev03() { return; }
		private void st03ev04() { return; }
		/// <summary>
		/// Handles each page load in state 3. The file-manager text means the upload page is ready,
		/// so state 4 lets the user post. Upload-page text loads the upload URL again, and a login
		/// page is filled in and sent with Enter.
		/// </summary>
		private void st03ev05()	// ログイン処理完了/記事投稿画面完了で、記事画面へ
		{
			Form1.Form1Instance.Label10 = "投稿準備中です";
			HtmlDocument htmlDocument1;
			htmlDocument1 = Form1.Form1Instance.WebBrowser1Document();
			Form1.Form1Instance.TextBoxText1 = htmlDocument1.Body.InnerHtml;
			if (htmlDocument1.Body.InnerHtml.IndexOf("ファイル管理") != -1)
			{
				Form1.Form1Instance.Timer4 = false;
				Form1.Form1Instance.Label10 = "投稿可能です";
				HlpSetStatus(4);
				return;
			}
			if (htmlDocument1.Body.InnerHtml.IndexOf("ファイルアップロード") != -1)
			{
				Form1.Form1Instance.Timer4 = false;
				Form1.Form1Instance.Label10 = "ログインしました";
				Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=control&process=upload");
				Form1.Form1Instance.Timer4 = true;
				return;
			}
			if (htmlDocument1.Body.InnerHtml.IndexOf("：：ログイン：：") != -1)
			{
				var htmlElement = Form1.Form1Instance.WebBrowser1DocumentGetElementById("id");
				if (htmlElement == null)
				{
					MessageBox.Show("エラーが発生しました。03-05-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Error);
					HlpSetStatus(1);
					return;
				}
				htmlElement.InnerText = Form1.Form1Instance.TextBoxText2;
				htmlElement = Form1.Form1Instance.WebBrowser1DocumentGetElementById("pass");
				htmlElement.InnerText = Form1.Form1Instance.TextBoxText3;
				// The password field gets focus so KeyInEnter sends the key press to this form
				// instead of calling InvokeMember.
				htmlElement.Focus();
                Form1.Form1Instance.KeyInEnter();
            }
		} //st03ev05
		/// <summary>
		/// Submits the first form, then goes to state 1, whose page-load handler works out the
		/// login state again.
		/// </summary>
		private void st03ev06()	// invoke指示
		{
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			HlpSetStatus(1);
			Form1.Form1Instance.Label10 = "ログアウト中";
		}
			
		/// <summary>
		/// After a timeout in state 3, form 0 is still submitted before the return to state 1, with
		/// an error code shown.
		/// </summary>
		private void st03ev07()	// タイムアウト
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			HlpSetStatus(1);
			Form1.Form1Instance.Label10 = "ログアウト中";
            MessageBox.Show("エラーが発生したためログアウトしました。\n03-07-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void st03ev08() { return; }
		private void st03ev09() // 完了
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			HlpSetStatus(1);
			Form1.Form1Instance.Label10 = "ログアウト中";
            MessageBox.Show("エラーが発生したためログアウトしました。\n03-09-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void st03ev10() { return; }
		//-------------記事管理画面
		private void st04ev01()	// 記事投稿画面の掲示板押下
		{
			return;
		}
		private void st04ev02()	// 記事投稿画面でアップロード押下の指示
		{
			int nCount;

			// Checks the inputs before the upload: 1 to 5 images in the list and a size from
			// SetTextBox6 between 380 and 670. For example, 3 images and a size of 500 pass, while
			// 6 images or a size of 700 only show a warning and stay in state 4.
			nCount = Form1.Form1Instance.ListBox2ItemsCount;
			if (nCount < 1)
			{
				MessageBox.Show("アップロード画像ファイルを指定(ドロップ)してください", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (nCount > 5)
			{
				MessageBox.Show("アップロード画像は最大5ファイルまでです", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			int nSize = Form1.Form1Instance.SetTextBox6();
			if (nSize < 380 || nSize > 670)
			{
				MessageBox.Show("380～670の範囲を設定してください", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Queued event 2 reaches st05ev02 in the new state 5, which starts the upload loop.
			HlpSetStatus(5);
			Form1.Form1Instance.SetEventQue(2);
			Form1.Form1Instance.Label10 = "画像アップロード準備中（このまましばらくお待ちください）";
		}
		private void st04ev03() { return; }
		private void st04ev04() { return; }
		private void st04ev05() { return; }
		/// <summary>
		/// Opens the logout URL and goes to state 1; when that page loads, st01ev05 finds the
		/// logged-out notice and returns to state 0.
		/// </summary>
		private void st04ev06()		// FC2ブログログアウト
		{
			Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=logging&process=out&lang=ja");
			HlpSetStatus(1);
			Form1.Form1Instance.Label10 = "ログアウト中";
		}
		private void	st04ev07() { return; }
		private void	st04ev08() { return; }
		private void	st04ev09() { return; }
		private void	st04ev10() { return; }
		//-------------
		private void	st05ev01() { return; }
		private void	st05ev02()	// 画像転送開始の指示
		{
			// Sets m_nUpFileSet to 1 so the next HlpUpload call works, then counts the run from
			// entry 0 up to the list's current size.
			Form1.Form1Instance.m_nUpFileSet = 1;
			m_nList2Count = 0;
			m_nList2Count_max = Form1.Form1Instance.ListBox2ItemsCount;
			if (m_nList2Count < 0)
				return;
			// HlpUpload fills the form but does not submit it; submitting happens in st05ev08 and
			// st08ev08.
			Form1.Form1Instance.Timer4 = false;
			HlpUpload();
		} //st05ev02

		private void	st05ev03() { return; }
		private void	st05ev04() { return; }
		/// <summary>
		/// Handles a page load in state 5. Unless the body shows the upload-done text or the
		/// select-a-file text, it returns and waits. HlpUpload then either prepares the next image
		/// or returns false when all entries are done. When all are done, the post HTML is built,
		/// the editor page opens, and the machine moves to state 6.
		/// </summary>
		private void	st05ev05()	// 画像転送完了
		{
			Form1.Form1Instance.Timer4 = false;
			HtmlDocument htmlDocument1 = Form1.Form1Instance.WebBrowser1Document();
			Form1.Form1Instance.TextBoxText1 = htmlDocument1.Body.InnerHtml;
			if ((htmlDocument1.Body.InnerHtml.IndexOf("ファイルをアップロードしました") == -1) && (htmlDocument1.Body.InnerHtml.IndexOf("アップロードするファイルを指定してください") == -1))
				return;
			// A true result also comes back when m_nUpFileSet is not 1, and then nothing else
			// happens here.
			if (false == HlpUpload())	// アップロードするファイルが0
			{
				m_strHtml = Form1.Form1Instance.MakeHtmp();	// 投稿本文を作る
				Form1.Form1Instance.Label10 = "投稿中（投稿が完了しましたら記事一覧が表示されます）";
				Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=editor&process=new");
				Form1.Form1Instance.Timer4 = true;
				HlpSetStatus(6);
			}
		} //st05ev05

		private void	st05ev06() { return; }
		/// <summary>
		/// Browser load-complete events in state 5 are passed back as queued event 5, so st05ev05
		/// runs.
		/// </summary>
		private void	st05ev07()	// 画像転送画完了 webBrowser1 OnDocumentCompleteEvent
		{
			Form1.Form1Instance.SetEventQue(5);
		}
		/// <summary>
		/// Before submitting, reads the upload field's outer HTML and takes the path between
		/// 'value="' and '" name='; the +7 skips the seven characters of 'value="'. When a path is
		/// found and cannot be opened as a file, the upload is treated as failed.
		/// </summary>
		private void	st05ev08()	// 確認エラー
		{
			HtmlElement htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("upfile");
			string strTemp = htmlElement1.OuterHtml;
			int n1 = strTemp.IndexOf("value=\"") + 7;
			int n2 = strTemp.IndexOf("\" name=");
			int n3 = n2 - n1;
			if (n3 > 0)
			{
				bool fCheck = false;
				string strTemp2 = strTemp.Substring(n1, n3);
				try
				{
					// Opening the file with a StreamReader tests that it exists and can be read;
					// any exception leaves fCheck false.
					StreamReader streamReader1 = new StreamReader(strTemp2);
					streamReader1.Close();
					fCheck = true;
				}
				catch { ; }
				if (fCheck == false)
				{
					Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=logging&process=out&lang=ja");
					HlpSetStatus(1);
					Form1.Form1Instance.Label10 = "ログアウト中";
                    // When the check fails, it logs out, switches the key-in type setting between
                    // 0 and 1 so the next run uses the other mode, tells the user to restart, and
                    // closes the application.
                    if (Form1.Form1Instance.GetRegKeyInType() == 0)
                    { Form1.Form1Instance.SetRegKeyInType(1); }
                    else
                    { Form1.Form1Instance.SetRegKeyInType(0); }
					MessageBox.Show("画像転送に失敗しました。\n現在の設定を変更しましたので一度終了した後再実行してみてください。\n05-08-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					Form1.Form1Instance.APClose();
					return;
				}
			}
			// When the path is readable, or when no path was found, the form is submitted and
			// state 8 waits for the result.
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			Form1.Form1Instance.Timer4 = true;
			Form1.Form1Instance.Label10 = "画像アップロード中（このまましばらくお待ちください）";
			HlpSetStatus(8);
		} //st05ev08
		private void	st05ev09()	// タイムアウト
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			HlpSetStatus(1);
			Form1.Form1Instance.Label10 = "ログアウト中";
            MessageBox.Show("エラーが発生したためログアウトしました。\n05-09-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		/// <summary>
		/// When state 5 ends without a reply, it logs out and returns straight to state 0, not
		/// state 1.
		/// </summary>
		private void	st05ev10()	// 完了
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=logging&process=out&lang=ja");
			HlpSetStatus(0);
			Form1.Form1Instance.Label10 = "ログアウトしました";
			MessageBox.Show("応答がないためログアウトします。\n再度ログインしてやり直してみてください。\n05-10-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		//-----------
		private void	st06ev01() { return; }
		private void	st06ev02() { return; }
		private void	st06ev03() { return; }
		private void	st06ev04() { return; }
		/// <summary>
		/// Fills in and submits the new-post form once the editor page has loaded. It returns and
		/// waits until the body and the "entry[title]" field exist. An empty title becomes the
		/// default text, and the body is the first text box, then the image HTML, then the second
		/// text box.
		/// </summary>
		private void	st06ev05()	// 記事投稿画面ロード完了
		{
			HtmlDocument htmlDocument1 = Form1.Form1Instance.WebBrowser1Document();
			if (htmlDocument1.Body == null)
				return;

			string strTemp = htmlDocument1.Body.InnerHtml;
			if (strTemp == null)
				return;

			Form1.Form1Instance.TextBoxText1 = strTemp;

			HtmlElement htmlElement1;
			if ((htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("entry[title]")) == null)
				return;
			Form1.Form1Instance.Timer4 = false;
			// エントリー記事本文作成
			// 記事タイトル
			if (Form1.Form1Instance.TextBoxText5 == "")
				htmlElement1.InnerText = "無題";
			else
				htmlElement1.InnerText = Form1.Form1Instance.TextBoxText5;
			// 記事本文
			htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("entry[body]");
			htmlElement1.InnerText = Form1.Form1Instance.TextBoxText4 + m_strHtml;
			htmlElement1.InnerText += Form1.Form1Instance.TextBoxText7;

			// 公開状態
			if (Form1.Form1Instance.CheckBox4Checked)
			{
				// The "entry[property]" radio group is used by position: entry 0 when CheckBox4 is
				// checked and entry 1 when it is not, so the form's button order matters.
				Form1.Form1Instance.WebBrowser1DocumentAllGetElementsByName("entry[property]")[0].SetAttribute("checked", "true");	// 非公開
			}
			else
			{
				Form1.Form1Instance.WebBrowser1DocumentAllGetElementsByName("entry[property]")[1].SetAttribute("checked", "true");	// 公開
			}
			// State 7 then waits for the result of the post.
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			Form1.Form1Instance.Timer4 = true;
			HlpSetStatus(7);
		}
		private void st06ev06() { return; }
		private void st06ev07()	// タイムアウト
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			HlpSetStatus(1);
			Form1.Form1Instance.Label10 = "ログアウト中";
            MessageBox.Show("エラーが発生したためログアウトしました。\n06-07-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void st06ev08() { return; }
		private void st06ev09()	// 完了
		{
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			HlpSetStatus(1);
			Form1.Form1Instance.Label10 = "ログアウト中";
            MessageBox.Show("エラーが発生したためログアウトしました。\n06-09-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		private void	st06ev10() { return; }
		//------------
		private void	st07ev01() { return; }
		private void	st07ev02() { return; }
		private void	st07ev03() { return; }
		private void	st07ev04() { return; }
		/// <summary>
		/// After a successful post, the state goes back to 3 before the modal Form2 dialog. Once
		/// the dialog closes, the upload page is loaded, so st03ev05 returns the machine to state
		/// 4, ready for the next post.
		/// </summary>
		private void	st07ev05()	// 投稿成功
		{
			HlpSetStatus(3);
			Form1.Form1Instance.Timer4 = false;
			Form1.Form1Instance.Form2ShowDialog();
			Form1.Form1Instance.Label10 = "投稿後処理中";
			Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=control&process=upload");
		}
		private void	st07ev06() { return; }
		/// <summary>
		/// Load-complete in state 7 is passed back as queued event 5, so st07ev05 runs.
		/// </summary>
		private void	st07ev07()	// 投稿完了 webBrowser1 OnDocumentCompleteEvent
		{
			Form1.Form1Instance.SetEventQue(5);
		}
		private void	st07ev08() { return; }
		private void	st07ev09() { return; }
		private void	st07ev10() { return; }
		//------------
		private void	st08ev01() { return; }
		private void	st08ev02() { return; }
		private void	st08ev03() { return; }
		private void	st08ev04() { return; }
		/// <summary>
		/// Handles the page that follows the first upload of an image. When its text shows no
		/// success message, it logs out, switches the key-in type, and closes the application, as
		/// st05ev08 does. On success, it prepares a second file, m_strOutputFname2, for the same
		/// list entry.
		/// </summary>
		private void	st08ev05()	// 画像転送完了
		{
			Form1.Form1Instance.Timer4 = false;
			HtmlDocument htmlDocument1 = Form1.Form1Instance.WebBrowser1Document();
			Form1.Form1Instance.TextBoxText1 = htmlDocument1.Body.InnerHtml;
			if (htmlDocument1.Body.OuterText.IndexOf("ファイルをアップロードしました") == -1)
			{
				Form1.Form1Instance.WebBrowser1Url("http://blog49.fc2.com/control.php?mode=logging&process=out&lang=ja");
				HlpSetStatus(1);
				Form1.Form1Instance.Label10 = "ログアウト中";
                if (Form1.Form1Instance.GetRegKeyInType() == 0)
                { Form1.Form1Instance.SetRegKeyInType(1); }
                else
                { Form1.Form1Instance.SetRegKeyInType(0); }
                MessageBox.Show("画像転送に失敗しました。\n現在の設定を変更しましたので一度終了した後再実行してみてください。\n08-05-01", "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Form1.Form1Instance.APClose();
				return;
			}
			
			// Re-encodes the image at quality 100, then 95, 90 and so on, until the output file is
			// under 500000 bytes or quality 0, the lowest, has been tried. For example, if quality
			// 100 gives 620000 bytes and 95 gives 480000, the loop stops at 95.
			long nQuality = 100;
			for (;;)
			{
				Form1.Form1Instance.CnvImg(nQuality);
				FileInfo fileInfo1 = new FileInfo(Form1.Form1Instance.m_strOutputFname2);
				Form1.Form1Instance.TextBoxText1 = String.Format("file size: {0:D} 品質: {1:D}", fileInfo1.Length, nQuality);
				if (fileInfo1.Length < 500000 || nQuality <= 0)
					break;
				nQuality = nQuality - 5;
				Form1.Form1Instance.Label10 = "画像を" + nQuality.ToString() + "%に圧縮中（このまましばらくお待ちください）";
				Application.DoEvents();
			}
			
			// Types the compressed file's path into the upload field with simulated keys, using
			// the same fill-in steps as HlpUpload; the form is not submitted until event 8.
			string strTemp = Form1.Form1Instance.m_strOutputFname2;
			var htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("upfile");
			htmlElement1.Focus();
            Form1.Form1Instance.KeyIn(strTemp, strTemp.Length);
			htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("description");
			htmlElement1.InnerText = Path.GetFileName(strTemp);
			htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("thumb");
			if (htmlElement1.GetAttribute("checked") == "True")
				htmlElement1.InvokeMember("click");
			htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("overwrite");
			htmlElement1.SetAttribute("value", "rename");

			// Starts Timer1, as HlpUpload does after filling the upload form.
			Form1.Form1Instance.Timer1 = true;
		} //st08ev05

		private void	st08ev06() { return; }
		private void	st08ev07()	// 転送完了
		{
			Form1.Form1Instance.SetEventQue(5);
		}
		/// <summary>
		/// Submits the second file, sets m_nUpFileSet to 1 again, and goes back to state 5, so the
		/// next st05ev05 calls HlpUpload for the next list entry.
		/// </summary>
		private void	st08ev08()
		{
			Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);				// invokeイベント
			Form1.Form1Instance.m_nUpFileSet = 1;
			Form1.Form1Instance.Timer4 = true;
			Form1.Form1Instance.Label10 = "画像アップロード中（このまましばらくお待ちください）";
			HlpSetStatus(5);
		}
		private void st08ev09() { return; }
		private void st08ev10() { return; }
		//-----------
		private void st09ev01() { return; }
		private void st09ev02() { return; }
		private void st09ev03() { return; }
		private void st09ev04() { return; }
		/// <summary>
		/// States 9, 10 and 11 each react only to event 5, going to states 5, 8 and 7.
		/// </summary>
		private void st09ev05()	// 画像転送完了
		{
			HlpSetStatus(5);
		}
		private void st09ev06() { return; }
		private void st09ev07() { return; }
		private void st09ev08() { return; }
		private void st09ev09() { return; }
		private void st09ev10() { return; }
		//-----------
		private void st10ev01() { return; }
		private void st10ev02() { return; }
		private void st10ev03() { return; }
		private void st10ev04() { return; }
		private void st10ev05()	// invoke完了
		{
			HlpSetStatus(8);
		}
		private void st10ev06() { return; }
		private void st10ev07() { return; }
		private void st10ev08() { return; }
		private void st10ev09() { return; }
		private void st10ev10() { return; }
		//-------------
		private void st11ev01() { return; }
		private void st11ev02() { return; }
		private void st11ev03() { return; }
		private void st11ev04() { return; }
		private void st11ev05()	// キーイン完了
		{
			HlpSetStatus(7);
		}
		private void st11ev06() { return; }
		private void st11ev07() { return; }
		private void st11ev08() { return; }
		private void st11ev09() { return; }
		private void st11ev10() { return; }

		//======================
		private bool HlpUpload()
		{
			// Prepares one list entry for upload, and only once per m_nUpFileSet arming, because
			// it clears the flag at once. It deletes both output files from the previous image
			// first. When the counter has reached the run size it returns false, which means the
			// run is finished. Otherwise it selects the entry, builds the image, fills the
			// description, types the path, clears the thumbnail option, sets overwrite to rename,
			// and returns true.
			if (Form1.Form1Instance.m_nUpFileSet != 1)
				return true;

			Form1.Form1Instance.m_nUpFileSet = 0;
			string strInOut = Form1.Form1Instance.m_strOutputFname;
			if (strInOut != null)
				File.Delete(strInOut);
			strInOut = Form1.Form1Instance.m_strOutputFname2;
			if (strInOut != null)
				File.Delete(strInOut);

			// With 2 images, calls with the counter at 0 and 1 prepare the images, and the third
			// call, with 2 >= 2, sets the maximum to -1 and returns false.
			if (m_nList2Count >= m_nList2Count_max)
			{
				m_nList2Count_max = -1;
				return false;
			}

			Form1.Form1Instance.Label10 = "アップロード画像作成中（このまましばらくお待ちください）";

			// Selecting the entry makes ListBox2Text that entry's path, which becomes the input
			// file for SetOutParam and MakeImg.
			Form1.Form1Instance.ListBox2SelectedIndex = m_nList2Count;
			m_nList2Count++;

			Form1.Form1Instance.m_strInputFname = Form1.Form1Instance.ListBox2Text;
			Form1.Form1Instance.SetOutParam();
			Form1.Form1Instance.MakeImg();
				HtmlElement htmlElement1;

			htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("description");
			strInOut = Form1.Form1Instance.m_strOutputFname;
			htmlElement1.InnerText = Path.GetFileName(strInOut);

			htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("upfile");
			htmlElement1.Focus();
			// The upload field gets focus so that KeyIn types the path into it as key presses.
			Form1.Form1Instance.KeyIn(strInOut, strInOut.Length);

			htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("thumb");
			// Clicks the thumbnail checkbox only when it is checked, which leaves it unchecked
			// whatever its state was before.
			if (htmlElement1.GetAttribute("checked") == "True")
				htmlElement1.InvokeMember("click");
			htmlElement1 = Form1.Form1Instance.WebBrowser1DocumentGetElementById("overwrite");
			htmlElement1.SetAttribute("value", "rename");

			Form1.Form1Instance.Timer1 = true;
			return true;
		}

		/// <summary>
		/// Marks the second "upload_size" element on the page as checked.
		/// </summary>
		private void	HlpRedio1()
		{
			Form1.Form1Instance.WebBrowser1DocumentAllGetElementsByName("upload_size")[1].SetAttribute("checked", "true");
		}
	} // internal class CFc2
} // bmaker
