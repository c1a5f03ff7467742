/*
 * Runs a login, image upload and blog posting sequence through the main form's embedded browser,
 * as a state machine with statuses 0 to 9 and events 1 to 9. Event picks the handler named after
 * the current status and the incoming event. Each handler reads or fills the loaded page, submits
 * forms, moves to the next status through HlpSetStatus and sometimes queues the next event with
 * SetEventQue. All UI, browser, timer and image work goes through the shared Form1.Form1Instance,
 * so this class keeps only the status, the upload counters and the generated article HTML. The
 * usual path is 0 (check credentials), 1 (open login page), 2 (log in), 3 (wait for image page), 4
 * (check files), then 5 and 8 once per image, 6 (fill the entry) and 7 (after posting), which
 * returns to 3.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace bmaker
{
    class CGoo
    {
        /// <summary>
        /// Current state and the switch key in Event. It starts at 0, and HlpSetStatus is the only
        /// code that changes it. A value outside 0 to 9 would match no case, so no handler would
        /// run.
        /// </summary>
        private int m_nStatus;
        /// <summary>
        /// Index of the next ListBox2 item to upload. HlpUpload increments it each time it starts a
        /// file, so it also counts the files started in the current batch.
        /// </summary>
        private int m_nList2Count;
        /// <summary>
        /// Number of files in the current batch. -1 means no batch is running or the last one has
        /// finished. HlpUpload sets -1 when the counter reaches this value, and st05ev05 checks for
        /// -1 to move on to posting.
        /// </summary>
        private int m_nList2Count_max = -1;

        /// <summary>
        /// Image HTML built by MakeHtmp after the last upload. st06ev05 puts it between the two
        /// user text boxes in the article body.
        /// </summary>
        private string m_strHtml = "";

        /// <summary>
        /// Shows status, event and time on Label14, restarts Timer6, then runs at most one handler.
        /// nEvent does not change during the call, so only one if in a case can match. For example,
        /// status 3 with event 5 runs st03ev05. An event outside 1 to 9 only updates the label and
        /// timer.
        /// </summary>
        public void Event(int nEvent)
        {
            Form1.Form1Instance.Label14 = string.Format(
                "gooマトリクス st-{0:D} ev-{1:D} {2:s}",
                m_nStatus,
                nEvent,
                DateTime.Now
                );
            // Pumps pending window messages so the label repaints before a handler that may block
            // on a dialog or on image work.
            Application.DoEvents();

            // Timer6 is switched off and on for every event, the same sequence HlpSetStatus uses
            // around a status change.
            Form1.Form1Instance.Timer6 = false;
            Form1.Form1Instance.Timer6 = true;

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
                    break;
            }
        }

        /// <summary>
        /// Timer6 stays off while the status changes, and EnableDisable runs with the new status
        /// before Timer6 is switched back on.
        /// </summary>
        private void HlpSetStatus(int nStatus)
        {
            Form1.Form1Instance.Timer6 = false;
            m_nStatus = nStatus;
            Form1.Form1Instance.EnableDisable(m_nStatus);
            Form1.Form1Instance.Timer6 = true;
            return;
        }

        /// <summary>
        /// Handles the start request while logged out. It needs both the ID box (TextBoxText2) and
        /// the password box (TextBoxText3) to be non-empty. Otherwise it shows a warning and stays
        /// at status 0 without starting Timer4.
        /// </summary>
        private void st00ev01()
        {
            if (Form1.Form1Instance.TextBoxText2 == "" || Form1.Form1Instance.TextBoxText3 == "")
            {
                MessageBox.Show(
                    "ID、または、パスワードを入力してください。",
                    "Bメーカー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }
            Form1.Form1Instance.Timer4 = true;
            // Status is set to 1 before event 1 is queued, so that event reaches st01ev01 and
            // opens the login page instead of running this check again.
            HlpSetStatus(1);
            Form1.Form1Instance.SetEventQue(1);
            Form1.Form1Instance.Label10 = "ログイン処理中";
        }
        private void st00ev02() { }
        private void st00ev03() { }
        private void st00ev04() { }
        private void st00ev05() { }
        private void st00ev06() { }
        private void st00ev07() { }
        private void st00ev08() { }
        private void st00ev09() { }


        /// <summary>
        /// Opens the login page. Its query string names the blog admin page as the place to return
        /// to after a successful login.
        /// </summary>
        private void st01ev01() { Form1.Form1Instance.WebBrowser1Url(
           "https://login.mail.goo.ne.jp/certify-cgi/login.cgi?" +
           "site=blog.goo.ne.jp&" +
           "success=http%3A%2F%2Fblog.goo.ne.jp%2Fadmin%2F"
           );
        }
        private void st01ev02() { }
        private void st01ev03() { }
        private void st01ev04() { }
        /// <summary>
        /// Reads the page loaded in status 1. A login form marker moves to status 2 and queues
        /// event 1 to fill the form, and a logged-out marker returns to 0. Anything else is treated
        /// as no connection, which shows a warning and also returns to 0. The page HTML is copied
        /// to TextBoxText1 each time.
        /// </summary>
        private void st01ev05()
        {
            Form1.Form1Instance.Timer4 = false;
            HtmlDocument doc = Form1.Form1Instance.WebBrowser1Document();
            // A missing body or HTML returns with Timer4 already off and the status still 1.
            if (doc.Body == null) return;
            string s = doc.Body.InnerHtml;
            if (s==null) return;
            Form1.Form1Instance.TextBoxText1 = s;

            if (s.IndexOf("gooIDログイン") != -1)
            {
                HlpSetStatus(2);
                Form1.Form1Instance.SetEventQue(1);
                Form1.Form1Instance.Timer4 = true;
            }
            else if (s.IndexOf("ログアウトしました") != -1)
            {
                Form1.Form1Instance.Label10 = "ログアウトしました";
                HlpSetStatus(0);
            }
            else
            {
                MessageBox.Show(
                     "ログイン画面へ接続できません。\nインターネットへの接続ができていない可能性があります。\n01-05-01",
                     "Bメーカー",
                     MessageBoxButtons.OK,
                     MessageBoxIcon.Warning
                 );
                HlpSetStatus(0);
            }
        }
        private void st01ev06() { }
        /// <summary>
        /// Event 7 aborts the login attempt: it stops Timer4, goes back to status 0 and shows the
        /// tagged error message.
        /// </summary>
        private void st01ev07() 
        {
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.Label10 = "ログアウト中";
            HlpSetStatus(0);

            MessageBox.Show(
                "エラーが発生しました。\n01-07-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
       }
        private void st01ev08() { }
        /// <summary>
        /// Event 9 ends the attempt the same way as event 7; only the tag in the message differs.
        /// </summary>
        private void st01ev09() { 
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.Label10 = "ログアウト中";
            HlpSetStatus(0);

            MessageBox.Show(
                "エラーが発生しました。\n01-09-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }


        /// <summary>
        /// Puts the ID and password into the fields with ids uname and pass, then submits the form
        /// at index 2. If uname is absent, it shows an error and sets status 1, so the next page
        /// load is checked again by st01ev05.
        /// </summary>
        private void st02ev01()
        {
            HtmlElement h;
            h = Form1.Form1Instance.WebBrowser1DocumentGetElementById("uname");
            if (h == null)
            {
                MessageBox.Show(
                    "エラーが発生しました。02-01-01",
                    "Bメーカー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                HlpSetStatus(1);
                return;
            }
            h.InnerText = Form1.Form1Instance.TextBoxText2;
            h = Form1.Form1Instance.WebBrowser1DocumentGetElementById("pass");
            h.InnerText = Form1.Form1Instance.TextBoxText3;
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(2);
        }
        private void st02ev02() { }
        private void st02ev03() { }
        private void st02ev04() { }
        /// <summary>
        /// Reads the page after the login submit. The error text is both searched for and shown in
        /// the warning, so it has to match the page exactly, including the space. If neither the
        /// error text nor the welcome marker is found, the status stays 2 and Timer4 keeps running.
        /// </summary>
        private void st02ev05()
        {
            string s = "gooIDまたはログインパス " +
                "ワードが誤っています。ご確認のう" +
                "え、再度ご入力ください。";
            HtmlDocument doc = Form1.Form1Instance.WebBrowser1Document();
            if (doc.Body == null) return;
            Form1.Form1Instance.TextBoxText1 = doc.Body.InnerHtml;
            if (doc.Body.InnerHtml.IndexOf(s) != -1)
            {
                // Timer4 is switched off before the modal warning is shown.
                Form1.Form1Instance.Timer4=false;
                MessageBox.Show(s, "Bメーカー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                HlpSetStatus(0);
                Form1.Form1Instance.Label10 = "ログアウト中";
                return;
            }
            if (doc.Body.InnerHtml.IndexOf("ようこそ") != -1)
            {
                Form1.Form1Instance.Timer4 = false;
                Form1.Form1Instance.Label10 = "ログインしました";
                // Opens the image management page and goes to status 3, where st03ev05 waits for
                // the upload marker.
                Form1.Form1Instance.WebBrowser1Url("http://blog.goo.ne.jp/admin/imgmanage/");
                Form1.Form1Instance.Timer4 = true;
                HlpSetStatus(3);
            }
        }
        private void st02ev06() { }
        /// <summary>
        /// Event 7 during login returns to status 0 with tag 02-07-01 and no logout submit, because
        /// no session exists yet.
        /// </summary>
        private void st02ev07() 
        {
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.Label10 = "ログアウト中";
            HlpSetStatus(0);

            MessageBox.Show(
                "エラーが発生しました。\n02-07-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }
        private void st02ev08() { }
        /// <summary>
        /// Event 9 during login ends the attempt the same way as event 7, with tag 02-09-01.
        /// </summary>
        private void st02ev09() {
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.Label10 = "ログアウト中";
            HlpSetStatus(0);

            MessageBox.Show(
                "エラーが発生しました。\n02-09-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }


        private void st03ev01() { }
        private void st03ev02() { }
        private void st03ev03() { }
        private void st03ev04() { }
        /// <summary>
        /// The two markers are checked one after the other. If a page contained both, the second
        /// check would win and leave status 0. If it contains neither, the status stays 3 while the
        /// label still says preparing.
        /// </summary>
        private void st03ev05()
        {
            Form1.Form1Instance.Label10 = "投稿準備中です";
            HtmlDocument doc = Form1.Form1Instance.WebBrowser1Document();
            Form1.Form1Instance.TextBoxText1 = doc.Body.InnerHtml;
            if (doc.Body.InnerHtml.IndexOf("画像のアップロードや整理") != -1)
            {
                Form1.Form1Instance.Timer4 = false;
                Form1.Form1Instance.Label10 = "投稿可能です";
                HlpSetStatus(4);
            }
            if (doc.Body.InnerHtml.IndexOf("gooIDログイン") != -1)
            {
                Form1.Form1Instance.Label10 = "ログアウト中";
                HlpSetStatus(0);
            }
        }
        /// <summary>
        /// Submits form 0 as a logout and sets status 1. The following page load then runs
        /// st01ev05, which finds the logged-out marker and returns to 0.
        /// </summary>
        private void st03ev06() { 
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";
        }
        /// <summary>
        /// Event 7 logs out the same way as event 6, but first stops Timer4 and afterwards shows an
        /// error.
        /// </summary>
        private void st03ev07() { 
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";

            MessageBox.Show(
                "エラーが発生したためログアウトしました。\n03-07-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }
        private void st03ev08() { }
        /// <summary>
        /// Event 9 is handled the same as event 7, with its own tag.
        /// </summary>
        private void st03ev09() { 
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";

            MessageBox.Show(
                "エラーが発生したためログアウトしました。\n03-09-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }


        private void st04ev01() { }
        /// <summary>
        /// Checks the upload request before anything is sent: 1 to 7 files in ListBox2, a size from
        /// 380 to 670 inclusive, and each file name, with extension, at most 13 characters. For
        /// example, photo_0001.jpg has 14 characters and is rejected. When all checks pass, it
        /// moves to status 5 and queues event 2, which runs st05ev02.
        /// </summary>
        private void st04ev02()
        {
            int ncnt=Form1.Form1Instance.ListBox2ItemsCount;

            if (ncnt<1)
            {
                MessageBox.Show(
                    "アップロード画像ファイルを指定(ドロップ)してください",
                    "Bメーカー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }
            if (ncnt > 7)
            {
                MessageBox.Show(
                    "アップロード画像は最大７ファイルまでです",
                    "Bメーカー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }
            {
                // The inner braces limit nSize to this check. Both 380 and 670 pass.
                int nSize = Form1.Form1Instance.SetTextBox6();
                if (nSize < 380 || nSize > 670)
                {
                    MessageBox.Show(
                       "380～670の範囲を設定してください",
                       "Bメーカー",
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Warning
                   );
                    return;
                }
            }
            for (int i = 0; i < ncnt; ++i)
            {
                // Selecting each index makes ListBox2Text return that item. The loop leaves the
                // last checked item selected, including when it returns early on a long name.
                Form1.Form1Instance.ListBox2SelectedIndex = i;
                string str = Path.GetFileName(Form1.Form1Instance.ListBox2Text);
                if (str.Length > 13)
                {
                    MessageBox.Show(
                        "ファイル名は拡張子を含めて13文字以下にしてください",
                        "Bメーカー",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }
            }
            HlpSetStatus(5);
            Form1.Form1Instance.SetEventQue(2);
            Form1.Form1Instance.Label10
                = "画像アップロード準備中（このまましばらくお待ちください）";
        }
        private void st04ev03() { }
        private void st04ev04() { }
        private void st04ev05() { }
        /// <summary>
        /// Same logout as st03ev06, for a user who is already on the upload-ready page.
        /// </summary>
        private void st04ev06() { 
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";
        }
        private void st04ev07() { }
        private void st04ev08() { }
        private void st04ev09() { }



        private void st05ev01() { }
        /// <summary>
        /// Starts a batch with the counter at 0 and the limit equal to the current list count, then
        /// starts the first file through HlpUpload.
        /// </summary>
        private void st05ev02() {
            m_nList2Count = 0;
            m_nList2Count_max = Form1.Form1Instance.ListBox2ItemsCount;
            if (m_nList2Count < 0) return;
            Form1.Form1Instance.Timer4 = false;
            HlpUpload();
        }
        private void st05ev03() { }
        private void st05ev04() { }
        /// <summary>
        /// Reads the page after an upload submit. Any of the four rejection messages (missing
        /// title, wrong type, duplicate, too large) logs out, flips a stored setting, explains and
        /// closes the application. The completion marker starts the next file, or starts posting
        /// once the batch is done.
        /// </summary>
        private void st05ev05() { 
            Form1.Form1Instance.Timer4=false;

            HtmlDocument doc = Form1.Form1Instance.WebBrowser1Document();
            Form1.Form1Instance.TextBoxText1 = doc.Body.InnerHtml;

            if (doc.Body.InnerHtml.IndexOf("画像のタイトルが入力されていません") != -1
                || doc.Body.InnerHtml.IndexOf("gif/jpg/pngのみです") != -1
                || doc.Body.InnerHtml.IndexOf("すでにアップロードされているファイルです") != -1
                || doc.Body.InnerHtml.IndexOf("超えたファイルが選択されています") != -1)
            {
                Form1.Form1Instance.m_nUpFileSet = 0;

                Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
                HlpSetStatus(1);
                Form1.Form1Instance.Label10 = "ログアウト中";
                // Flips the stored value: 0 becomes 1, and any other value becomes 0.
                if (Form1.Form1Instance.GetRegKeyInType() == 0)
                    Form1.Form1Instance.SetRegKeyInType(1);
                else Form1.Form1Instance.SetRegKeyInType(0);
                MessageBox.Show(
                    "画像転送に失敗しました。\n"
                    +"現在の設定を変更しましたので一度終了した後再実行してみてください\n"
                    +"※同一ファイル名が存在している場合がありますので、ファイル名を変更すると成功する場合があります。\n"
                    +"05-05-01",
                    "Bメーカー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                Form1.Form1Instance.APClose();
                return;
            }
            if (doc.Body.InnerHtml.IndexOf("番目 / 画像の登録が完了しました") != -1)
            {
                // m_nUpFileSet is 1 after HlpUpload and 2 after st05ev08. HlpUpload returns at
                // once unless it is 0, so clearing 2 here is what lets the next file start. If it
                // is still 1, the call below does nothing and the batch limit is unchanged.
                if (Form1.Form1Instance.m_nUpFileSet == 2)
                {
                    Form1.Form1Instance.m_nUpFileSet = 0;
                }

                HlpUpload();
                // For two files, st05ev02 starts index 0 (counter 1), the first success starts
                // index 1 (counter 2), and the second success makes HlpUpload see 2 >= 2 and set
                // -1, so this branch runs.
                if (m_nList2Count_max == -1)
                {
                    m_strHtml = Form1.Form1Instance.MakeHtmp();
                    Form1.Form1Instance.Label10
                        = "投稿中（投稿が完了しましたら記事一覧が表示されます）";

                    Form1.Form1Instance.WebBrowser1Url(
                        "http://blog.goo.ne.jp/admin.php?fid=newentry");

                    Form1.Form1Instance.Timer4 = true;
                    HlpSetStatus(6);

                    // HlpUpload sets the flag to 1 even when it only ends the batch, so it is
                    // cleared here to leave the next batch free to start.
                    Form1.Form1Instance.m_nUpFileSet = 0;
                }
            }
        }
        private void st05ev06() { }
        /// <summary>
        /// Event 7 during an upload logs out, tags 05-07-01 and leaves status 1 to catch the
        /// logged-out page.
        /// </summary>
        private void st05ev07() {
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";

            MessageBox.Show(
                "エラーが発生したためログアウトしました。\n05-07-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }
        /// <summary>
        /// Re-encodes the current image at falling quality until the output is under 1,000,000
        /// bytes, or until quality 0, the lowest, whose output is sent whatever its size.
        /// Quality starts at 100 and drops by 5 each pass, for example 100, then 95, then 90
        /// for a file that only fits at 90. The label shows the quality of the next pass before
        /// that pass runs, and DoEvents keeps the window responsive between passes.
        /// </summary>
        private void st05ev08()
        {
            long nQ = 100;
            for (; ; )
            {
                Form1.Form1Instance.CnvImg(nQ);
                FileInfo info = new FileInfo(Form1.Form1Instance.m_strOutputFname2);
                Form1.Form1Instance.TextBoxText1 = string.Format("file size: {0:D} 品質: {1:D}", info.Length, nQ);
                if (info.Length < 1000000 || nQ <= 0) break;
                nQ = nQ - 5;
                Form1.Form1Instance.Label10 = "画像を" + nQ.ToString()+"%に圧縮中（このまましばらくお待ちください）";
                Application.DoEvents();
            }
            // The file path is typed as simulated keystrokes into the second file field, the file
            // name becomes the title, and Enter submits the form.
            string s = Form1.Form1Instance.m_strOutputFname2;
            HtmlElement h;
            h = Form1.Form1Instance.WebBrowser1DocumentGetElementById("userfile[1]");
            // The field needs focus before KeyIn, because the keystrokes go to the focused
            // element.
            h.Focus();
            Form1.Form1Instance.KeyIn(s, s.Length);
            h = Form1.Form1Instance.WebBrowser1DocumentGetElementById("raw_title[1]");
            h.InnerText = Path.GetFileName(s);
            Form1.Form1Instance.KeyInEnter();

            // Flag 2 marks this second submit as sent. st05ev05 clears it when the completion
            // marker appears.
            Form1.Form1Instance.m_nUpFileSet = 2;
            Form1.Form1Instance.Timer4 = true;
            Form1.Form1Instance.Label10 = "画像アップロード中（このまましばらくお待ちください）";
            // Status 8 takes the next page load and only returns to 5 through st08ev05, so the
            // load after that is checked by st05ev05.
            HlpSetStatus(8);
        }
        /// <summary>
        /// Event 9 during an upload ends the same way as event 7, with its own tag.
        /// </summary>
        private void st05ev09() { 
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";

            MessageBox.Show(
                "エラーが発生したためログアウトしました。\n05-09-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }


        private void st06ev01() { }
        private void st06ev02() { }
        private void st06ev03() { }
        private void st06ev04() { }
        /// <summary>
        /// Fills and submits the new-entry form. The title is the user's title or a default text
        /// when that is empty, and the body is TextBoxText4, then the image HTML, then
        /// TextBoxText7. The draft box is checked when CheckBox4 is set, form 2 is submitted and
        /// the status moves to 7.
        /// </summary>
        private void st06ev05() {

            HtmlDocument doc = Form1.Form1Instance.WebBrowser1Document();

            if (doc.Body == null) return;

            string s = doc.Body.InnerHtml;
            if (s == null) return;

            Form1.Form1Instance.TextBoxText1 = s;

            HtmlElement h;
            // While the title field is not on the page yet, it returns with Timer4 still on and
            // the status still 6, so a later load can try again.
            if (null == (h = Form1.Form1Instance.WebBrowser1DocumentGetElementById("title")))
            {
                return;
            }
            Form1.Form1Instance.Timer4 = false;
            if (Form1.Form1Instance.TextBoxText5=="") h.InnerText = "無題"; 
            else  h.InnerText = Form1.Form1Instance.TextBoxText5;

            h = Form1.Form1Instance.WebBrowser1DocumentGetElementById("text");
            h.InnerText = Form1.Form1Instance.TextBoxText4 + m_strHtml;

            h.InnerText += Form1.Form1Instance.TextBoxText7;

            if (Form1.Form1Instance.CheckBox4Checked)
            {
                // Checks the first element named draft; the entry is then submitted as a draft.
                Form1.Form1Instance.WebBrowser1DocumentAllGetElementsByName("draft")[0].SetAttribute("checked", "true");
            }
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(2);

            HlpSetStatus(7);
        }
        private void st06ev06() { }
        /// <summary>
        /// Event 7 while posting logs out with tag 06-07-01.
        /// </summary>
        private void st06ev07() { 
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";

            MessageBox.Show(
                "エラーが発生したためログアウトしました。\n06-07-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }
        private void st06ev08() { }
        /// <summary>
        /// Event 9 while posting logs out the same way, with tag 06-09-01.
        /// </summary>
        private void st06ev09() {
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";

            MessageBox.Show(
                "エラーが発生したためログアウトしました。\n06-09-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }


        private void st07ev01() { }
        private void st07ev02() { }
        private void st07ev03() { }
        private void st07ev04() { }
        /// <summary>
        /// Runs after the post page loads. It shows Form2 modally, and only after that dialog
        /// closes does it go back to the image page and status 3, ready for another batch.
        /// </summary>
        private void st07ev05() {
            Form1.Form1Instance.Form2ShowDialog();
            Form1.Form1Instance.Label10 = "投稿後処理中";
            Form1.Form1Instance.WebBrowser1Url("http://blog.goo.ne.jp/admin/imgmanage/");
            HlpSetStatus(3);
            return;
        }
        private void st07ev06() { }
        private void st07ev07() { }
        private void st07ev08() { }
        private void st07ev09() { }


        private void st08ev01() { }
        private void st08ev02() { }
        private void st08ev03() { }
        private void st08ev04() { }
        /// <summary>
        /// Only moves from 8 back to 5; see st05ev08.
        /// </summary>
        private void st08ev05() {
            HlpSetStatus(5);
        }
        private void st08ev06() { }
        /// <summary>
        /// Event 7 between upload steps logs out with tag 08-07-01.
        /// </summary>
        private void st08ev07() {
            Form1.Form1Instance.Timer4 = false;
            Form1.Form1Instance.WebBrowser1DocumentFormsInvokeMember(0);
            HlpSetStatus(1);
            Form1.Form1Instance.Label10 = "ログアウト中";

            MessageBox.Show(
                "エラーが発生したためログアウトしました。\n08-07-01",
                "Bメーカー",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }
        private void st08ev08() { }
        private void st08ev09() { }


        private void st09ev01() { }
        private void st09ev02() { }
        private void st09ev03() { }
        private void st09ev04() { }
        private void st09ev05() { }
        private void st09ev06() { }
        private void st09ev07() { }
        private void st09ev08() { }
        private void st09ev09() { }


        /// <summary>
        /// Prepares and fills in the next image. It returns at once if an upload is already marked,
        /// then marks one (1) and deletes both output files from the last image. It ends the batch
        /// when every item has been started. Otherwise it selects the next item, makes the output
        /// image with the form's settings and puts its path and name into the first file and title
        /// fields.
        /// </summary>
        private void HlpUpload()
        {
            if (Form1.Form1Instance.m_nUpFileSet != 0) return;
            Form1.Form1Instance.m_nUpFileSet = 1;

            string str;

            str = Form1.Form1Instance.m_strOutputFname;
            // File.Delete does not fail when the file does not exist, so a first run with stale
            // names is harmless. A null name is skipped.
            if (str != null) File.Delete(str);

            str = Form1.Form1Instance.m_strOutputFname2;
            if (str != null) File.Delete(str);

            if (m_nList2Count >= m_nList2Count_max)
            {
                m_nList2Count_max = -1;
                return;
            }

            Form1.Form1Instance.Label10 = "アップロード画像作成中（このまましばらくお待ちください）";

            Form1.Form1Instance.ListBox2SelectedIndex = m_nList2Count;
            // The counter goes up after selecting, so it always equals the number of files
            // started.
            ++m_nList2Count;

            Form1.Form1Instance.m_strInputFname = Form1.Form1Instance.ListBox2Text;
            Form1.Form1Instance.SetOutParam();

            HlpRedio1();
            Form1.Form1Instance.MakeImg();

            HtmlElement h;
            str = Form1.Form1Instance.m_strOutputFname;
            h = Form1.Form1Instance.WebBrowser1DocumentGetElementById("raw_title[0]");
            h.InnerText = Path.GetFileName(str);
            h = Form1.Form1Instance.WebBrowser1DocumentGetElementById("userfile[0]");
            h.Focus();
            Form1.Form1Instance.KeyIn(str, str.Length);
            // Turns on Timer1 after the path has been typed into the first file field.
            Form1.Form1Instance.Timer1 = true;
        }

        /// <summary>
        /// Checks the second element named upload_size (index 1), which fixes the size option on
        /// the upload form.
        /// </summary>
        private void HlpRedio1()
        {
            Form1.Form1Instance.WebBrowser1DocumentAllGetElementsByName("upload_size")[1].SetAttribute("checked", "true");
        }
    }
}
