/*
 * Checks a TyranoScript project's images through a Windows Forms front end, and shows which
 * referenced images are missing and which image names occur more than once. The folder and
 * language chosen are saved as small text files under the local application data folder and
 * restored at startup. The start button checks that the folder has a "scenario" subfolder, then
 * runs NativeBridge.Run on a BackgroundWorker with that folder and a fresh temporary result path.
 * The completion handler reads that file as tab-separated key/value lines, fills the two result
 * lists and summary labels, and deletes the file. Every visible text comes from T, so
 * ApplyLanguage can relabel the whole form at any time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace TyranoPicChecker
{
    public class MainForm : Form
    {
        private TextBox txtFolder;
        private Button btnBrowse;
        private Button btnStart;
        private Button btnOpenReport;
        private ComboBox cmbLanguage;

        private Label lblTitle;
        private Label lblLanguage;
        private Label lblFolder;
        private Label lblStatus;
        private Label lblInfo;

        private ProgressBar progressBar;
        private TabControl tabs;

        private TabPage tabLog;
        private TabPage tabMissing;
        private TabPage tabDuplicate;

        private TextBox txtLog;
        private ListView listMissing;
        private ListView listDuplicate;

        private BackgroundWorker worker;

        /// <summary>
        /// Set from the REPORT line of the result file and cleared at each start; it decides
        /// whether the open-report button is enabled.
        /// </summary>
        private string lastReportPath = null;
        /// <summary>
        /// A new unique path for each run, shared between btnStart_Click, which creates the name,
        /// and worker_Completed, which reads and deletes the file.
        /// </summary>
        private string tempResultPath = null;

        /// <summary>
        /// The controls must exist before the loaders touch them. ApplyLanguage is called
        /// explicitly so the texts are set even when loading leaves the language index unchanged.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            LoadLastFolder();
            LoadLanguage();
            ApplyLanguage();
        }

        /// <summary>
        /// Index 1 is "English" because of the order in which the items are added in
        /// InitializeComponent. The null check makes T return Japanese before the combo box exists.
        /// </summary>
        private bool IsEnglish()
        {
            return cmbLanguage != null && cmbLanguage.SelectedIndex == 1;
        }

        private string T(string ja, string en)
        {
            return IsEnglish() ? en : ja;
        }

        /// <summary>
        /// Can run mid-check when the language changes, so the status label is rewritten only while
        /// the worker is idle; a running "Processing..." text is left alone.
        /// </summary>
        private void ApplyLanguage()
        {
            this.Text = T("TyranoScript 画像ファイルチェッカー", "TyranoScript Image File Checker");

            lblTitle.Text = this.Text;
            lblFolder.Text = T("TyranoScript プロジェクトフォルダ", "TyranoScript Project Folder");
            lblLanguage.Text = T("言語選択", "Language");

            btnBrowse.Text = T("参照...", "Browse...");
            btnStart.Text = T("画像チェック開始", "Start Image Check");
            btnOpenReport.Text = T("レポートを開く", "Open Report");

            if (!worker.IsBusy)
            {
                // The bar reaches 100 only at the end of a successful run, because btnStart_Click
                // resets it to 0, so 100 means the last check completed.
                if (progressBar.Value == 100)
                {
                    lblStatus.Text = T("完了", "Completed");
                }
                else
                {
                    lblStatus.Text = T("待機中", "Ready");
                }
            }

            tabLog.Text = T("ログ", "Log");

            // Counts come from the list rows that are currently shown, and the "(n)" suffix is
            // left off when a list is empty.
            int missingCount = listMissing.Items.Count;
            int duplicateCount = listDuplicate.Items.Count;

            tabMissing.Text = missingCount > 0
                ? string.Format(T("不足画像 ({0})", "Missing Images ({0})"), missingCount)
                : T("不足画像", "Missing Images");

            tabDuplicate.Text = duplicateCount > 0
                ? string.Format(T("同名画像 ({0})", "Duplicate Names ({0})"), duplicateCount)
                : T("同名画像", "Duplicate Names");

            // Column indexes must match the order of Columns.Add in InitializeComponent;
            // reordering those calls would put the headers on the wrong columns.
            listMissing.Columns[0].Text = T("シナリオ", "Scenario");
            listMissing.Columns[1].Text = T("行", "Line");
            listMissing.Columns[2].Text = T("不足画像", "Missing Image");

            listDuplicate.Columns[0].Text = T("シナリオ", "Scenario");
            listDuplicate.Columns[1].Text = T("行", "Line");
            listDuplicate.Columns[2].Text = T("画像名", "Image Name");
            listDuplicate.Columns[3].Text = T("個数", "Count");
            listDuplicate.Columns[4].Text = T("保存場所", "Locations");
        }

        /// <summary>
        /// Applies the new texts, then saves the choice, so the next start opens in the same
        /// language.
        /// </summary>
        private void cmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            ApplyLanguage();
            SaveLanguage();
        }

        /// <summary>
        /// Builds every control in code with Japanese default texts, which ApplyLanguage later
        /// replaces. It also creates the worker that ApplyLanguage queries, so it must run first.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "TyranoScript 画像ファイルチェッカー";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(920, 690);
            this.MinimumSize = new Size(820, 590);
            this.Font = new Font("Yu Gothic UI", 10F);

            lblTitle = new Label();
            lblTitle.Text = "TyranoScript 画像ファイルチェッカー";
            lblTitle.Font = new Font("Yu Gothic UI", 16F, FontStyle.Bold);
            lblTitle.AutoSize = true;
            lblTitle.Location = new Point(20, 18);

            lblLanguage = new Label();
            lblLanguage.Text = "言語選択";
            lblLanguage.AutoSize = true;
            lblLanguage.Location = new Point(706, 24);
            lblLanguage.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            cmbLanguage = new ComboBox();
            cmbLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLanguage.Location = new Point(780, 19);
            cmbLanguage.Size = new Size(100, 30);
            cmbLanguage.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cmbLanguage.Items.Add("日本語");
            cmbLanguage.Items.Add("English");
            cmbLanguage.SelectedIndex = 0;
            cmbLanguage.SelectedIndexChanged += cmbLanguage_SelectedIndexChanged;

            lblFolder = new Label();
            lblFolder.Text = "TyranoScript プロジェクトフォルダ";
            lblFolder.AutoSize = true;
            lblFolder.Location = new Point(22, 65);

            txtFolder = new TextBox();
            txtFolder.Location = new Point(25, 90);
            txtFolder.Size = new Size(745, 30);
            txtFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            btnBrowse = new Button();
            btnBrowse.Text = "参照...";
            btnBrowse.Location = new Point(785, 88);
            btnBrowse.Size = new Size(105, 34);
            btnBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnBrowse.Click += btnBrowse_Click;

            btnStart = new Button();
            btnStart.Text = "画像チェック開始";
            btnStart.Location = new Point(25, 137);
            btnStart.Size = new Size(180, 42);
            btnStart.Click += btnStart_Click;

            btnOpenReport = new Button();
            btnOpenReport.Text = "レポートを開く";
            btnOpenReport.Location = new Point(220, 137);
            btnOpenReport.Size = new Size(160, 42);
            btnOpenReport.Enabled = false;
            btnOpenReport.Click += btnOpenReport_Click;

            lblStatus = new Label();
            lblStatus.Text = "待機中";
            lblStatus.AutoSize = true;
            lblStatus.Location = new Point(400, 148);

            progressBar = new ProgressBar();
            progressBar.Location = new Point(25, 195);
            progressBar.Size = new Size(865, 24);
            progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lblInfo = new Label();
            lblInfo.Text = "チェック待機中";
            lblInfo.Location = new Point(25, 230);
            lblInfo.Size = new Size(865, 28);
            lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            tabs = new TabControl();
            tabs.Location = new Point(25, 270);
            tabs.Size = new Size(865, 390);
            tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            tabLog = new TabPage();
            tabLog.Text = "ログ";

            tabMissing = new TabPage();
            tabMissing.Text = "不足画像";

            tabDuplicate = new TabPage();
            tabDuplicate.Text = "同名画像";

            txtLog = new TextBox();
            txtLog.Dock = DockStyle.Fill;
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Both;
            txtLog.WordWrap = false;

            listMissing = new ListView();
            listMissing.Dock = DockStyle.Fill;
            listMissing.View = View.Details;
            listMissing.FullRowSelect = true;
            listMissing.GridLines = true;
            listMissing.Columns.Add("シナリオ", 280);
            listMissing.Columns.Add("行", 70);
            listMissing.Columns.Add("不足画像", 440);

            listDuplicate = new ListView();
            listDuplicate.Dock = DockStyle.Fill;
            listDuplicate.View = View.Details;
            listDuplicate.FullRowSelect = true;
            listDuplicate.GridLines = true;
            listDuplicate.Columns.Add("シナリオ", 190);
            listDuplicate.Columns.Add("行", 55);
            listDuplicate.Columns.Add("画像名", 180);
            listDuplicate.Columns.Add("個数", 55);
            listDuplicate.Columns.Add("保存場所", 360);

            tabLog.Controls.Add(txtLog);
            tabMissing.Controls.Add(listMissing);
            tabDuplicate.Controls.Add(listDuplicate);

            tabs.TabPages.Add(tabLog);
            tabs.TabPages.Add(tabMissing);
            tabs.TabPages.Add(tabDuplicate);

            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_Completed;

            this.Controls.Add(lblTitle);
            this.Controls.Add(lblLanguage);
            this.Controls.Add(cmbLanguage);
            this.Controls.Add(lblFolder);
            this.Controls.Add(txtFolder);
            this.Controls.Add(btnBrowse);
            this.Controls.Add(btnStart);
            this.Controls.Add(btnOpenReport);
            this.Controls.Add(lblStatus);
            this.Controls.Add(progressBar);
            this.Controls.Add(lblInfo);
            this.Controls.Add(tabs);
        }

        /// <summary>
        /// Prefixes a wall-clock timestamp, e.g. "14:05:09  [INFO] Check started.". It touches a
        /// control, so it is called only from UI-thread handlers.
        /// </summary>
        private void Log(string s)
        {
            txtLog.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + s + Environment.NewLine);
        }

        /// <summary>
        /// Creates the settings folder as a side effect, so callers can write to the returned path
        /// straight away.
        /// </summary>
        private string GetSettingsFilePath()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TyranoPicChecker");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return Path.Combine(folder, "last_folder.txt");
        }
        
        /// <summary>
        /// Goes through GetSettingsFilePath so the shared folder is created, and the language file
        /// sits beside last_folder.txt.
        /// </summary>
        private string GetLanguageFilePath()
        {
            return Path.Combine(Path.GetDirectoryName(GetSettingsFilePath()), "language.txt");
        }

        /// <summary>
        /// Only "en", after trimming and ignoring case (e.g. "EN\r\n"), selects English; any other
        /// content keeps Japanese. A change of index raises SelectedIndexChanged, which relabels
        /// the form and writes the file back.
        /// </summary>
        private void LoadLanguage()
        {
            try
            {
                string path = GetLanguageFilePath();

                if (File.Exists(path))
                {
                    string lang = File.ReadAllText(path, Encoding.UTF8).Trim();
                    cmbLanguage.SelectedIndex = string.Equals(lang, "en", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                }
            }
            catch
            {
                // 言語設定が読み込めなくても日本語で起動する。
            }
        }

        /// <summary>
        /// Stores "en" or "ja", the values LoadLanguage recognises.
        /// </summary>
        private void SaveLanguage()
        {
            try
            {
                string lang = IsEnglish() ? "en" : "ja";
                File.WriteAllText(GetLanguageFilePath(), lang, Encoding.UTF8);
            }
            catch
            {
                // 設定保存に失敗しても処理は継続する。
            }
        }

        /// <summary>
        /// A saved folder is restored only if it still exists, so a deleted or moved project leaves
        /// the box empty.
        /// </summary>
        private void LoadLastFolder()
        {
            try
            {
                string path = GetSettingsFilePath();

                if (File.Exists(path))
                {
                    string folder = File.ReadAllText(path, Encoding.UTF8).Trim();

                    if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder))
                    {
                        txtFolder.Text = folder;
                    }
                }
            }
            catch
            {
                // 保存済みフォルダが読めなくても起動は継続する。
            }
        }

        /// <summary>
        /// Blank input is ignored rather than overwriting a previously saved folder.
        /// </summary>
        private void SaveLastFolder(string folder)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    File.WriteAllText(GetSettingsFilePath(), folder.Trim(), Encoding.UTF8);
                }
            }
            catch
            {
                // 保存に失敗しても処理は継続する。
            }
        }

        /// <summary>
        /// Starts the dialog at the typed folder when it exists, and saves a confirmed choice at
        /// once, before any check runs.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = T("scenario フォルダが入っている TyranoScriptプロジェクトを選択してください。", "Select the TyranoScript project folder that contains the scenario folder.");
            dlg.ShowNewFolderButton = false;

            string current = txtFolder.Text.Trim();

            if (!string.IsNullOrWhiteSpace(current) && Directory.Exists(current))
            {
                dlg.SelectedPath = current;
            }

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                txtFolder.Text = dlg.SelectedPath;
                SaveLastFolder(dlg.SelectedPath);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Example: "C:\game" passes only if "C:\game\scenario" exists.
        /// Previous results are cleared and the inputs are disabled, so a second run cannot be
        /// started while the worker is busy.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            string folder = txtFolder.Text.Trim();

            if (string.IsNullOrWhiteSpace(folder))
            {
                MessageBox.Show(this, T("対象フォルダを選択してください。", "Please select a target folder."), T("確認", "Confirm"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!Directory.Exists(Path.Combine(folder, "scenario")))
            {
                MessageBox.Show(this, T("選択したフォルダ内に scenario フォルダがありません。", "The selected folder does not contain a scenario folder."), T("確認", "Confirm"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            SaveLastFolder(folder);

            txtLog.Clear();
            listMissing.Items.Clear();
            listDuplicate.Items.Clear();
            tabMissing.Text = T("不足画像", "Missing Images");
            tabDuplicate.Text = T("同名画像", "Duplicate Names");
            lastReportPath = null;

            // A GUID in "N" format gives 32 hex digits, so concurrent instances never share a
            // result file.
            tempResultPath = Path.Combine(Path.GetTempPath(), "TyranoPicChecker_" + Guid.NewGuid().ToString("N") + ".txt");

            btnOpenReport.Enabled = false;
            btnStart.Enabled = false;
            btnBrowse.Enabled = false;
            txtFolder.Enabled = false;

            lblStatus.Text = T("処理中...", "Processing...");
            lblInfo.Text = T("画像ファイルをチェックしています...", "Checking image files...");

            progressBar.Value = 0;
            // Marquee style is used because the worker reports no progress.
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.MarqueeAnimationSpeed = 25;

            tabs.SelectedTab = tabLog;
            Log(T("[INFO] 処理を開始しました。", "[INFO] Check started."));

            // The array order (project folder, result path) must match the indexes read in
            // worker_DoWork.
            worker.RunWorkerAsync(new string[] { folder, tempResultPath });
        }

        /// <summary>
        /// Runs on a worker thread, so it must not touch controls; an exception thrown here reaches
        /// worker_Completed as e.Error.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] args = (string[])e.Argument;

            e.Result = NativeBridge.Run(args[0], args[1]);
        }

        /// <summary>
        /// Expects "scenario|line|image". Extra fields are joined back into the image column, e.g.
        /// "first.ks|12|bg/a|b.png" shows first.ks, 12, "bg/a|b.png". A value with fewer than three
        /// fields still gets a row, placed whole in the image column.
        /// </summary>
        private void AddMissingItem(string value)
        {
            string[] p = value.Split('|');

            if (p.Length >= 3)
            {
                var item = new ListViewItem(p[0]);
                item.SubItems.Add(p[1]);

                // 画像名にパイプが含まれる場合、残り部分もまとめて表示する。
                string missingImage = p[2];

                for (int i = 3; i < p.Length; i++)
                {
                    missingImage = missingImage + "|" + p[i];
                }

                item.SubItems.Add(missingImage);
                listMissing.Items.Add(item);
            }
            else
            {
                var item = new ListViewItem("");
                item.SubItems.Add("");
                item.SubItems.Add(value);
                listMissing.Items.Add(item);
            }
        }

        /// <summary>
        /// Expects "scenario|line|name|count|locations", and everything from the fifth field on is
        /// rejoined with "|". A value with fewer than five fields adds no row.
        /// </summary>
        private void AddDuplicateItem(string value)
        {
            string[] p = value.Split('|');

            if (p.Length >= 5)
            {
                ListViewItem item = new ListViewItem(p[0]);
                item.SubItems.Add(p[1]);
                item.SubItems.Add(p[2]);
                item.SubItems.Add(p[3]);

                // 保存場所にパイプが含まれる場合でも値を欠落させない。
                string locations = p[4];

                for (int i = 5; i < p.Length; i++)
                {
                    locations = locations + "|" + p[i];
                }

                item.SubItems.Add(locations);
                listDuplicate.Items.Add(item);
            }
        }

        /// <summary>
        /// Controls are re-enabled before any early return, so every outcome leaves the form usable
        /// again. Checks run in order: worker exception, missing result file, then the file's own
        /// SUCCESS flag.
        /// </summary>
        private void worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.MarqueeAnimationSpeed = 0;
            progressBar.Style = ProgressBarStyle.Continuous;

            btnStart.Enabled = true;
            btnBrowse.Enabled = true;
            txtFolder.Enabled = true;

            if (e.Error != null)
            {
                lblStatus.Text = T("エラー", "Error");
                lblInfo.Text = T("処理中にエラーが発生しました。", "An error occurred during processing.");
                Log("[ERROR] " + e.Error.Message);
                return;
            }

            if (string.IsNullOrWhiteSpace(tempResultPath) || !File.Exists(tempResultPath))
            {
                lblStatus.Text = T("エラー", "Error");
                lblInfo.Text = T("結果ファイルを読み込めませんでした。", "Could not read the result file.");
                Log(T("[ERROR] 結果ファイルがありません。", "[ERROR] Result file was not found."));
                return;
            }

            int processed = 0;
            int total = 0;
            int found = 0;
            int missing = 0;
            int duplicate = 0;
            bool success = false;
            string error = "";

            // Each line is split at its first tab only, so values may contain tabs. Blank lines,
            // tab-less lines and unknown keys are skipped. A repeated scalar key keeps its last
            // value, while each ITEM or DUPITEM line adds one row. A count that fails to parse
            // becomes 0.
            string[] lines = File.ReadAllLines(tempResultPath, Encoding.UTF8);

            foreach (string line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                int pos = line.IndexOf('\t');

                if (pos < 0)
                {
                    continue;
                }

                string key = line.Substring(0, pos);
                string value = line.Substring(pos + 1);

                if (key == "SUCCESS")
                {
                    // Only the exact value "1" counts as success; a missing SUCCESS line leaves it
                    // false.
                    success = value == "1";
                }
                else if (key == "PROCESSED")
                {
                    int.TryParse(value, out processed);
                }
                else if (key == "TOTAL")
                {
                    int.TryParse(value, out total);
                }
                else if (key == "FOUND")
                {
                    int.TryParse(value, out found);
                }
                else if (key == "MISSING")
                {
                    int.TryParse(value, out missing);
                }
                else if (key == "DUPLICATE")
                {
                    int.TryParse(value, out duplicate);
                }
                else if (key == "REPORT")
                {
                    lastReportPath = value;
                }
                else if (key == "ERROR")
                {
                    error = value;
                }
                else if (key == "ITEM")
                {
                    AddMissingItem(value);
                }
                else if (key == "DUPITEM")
                {
                    AddDuplicateItem(value);
                }
            }

            // The file has been fully read into lines, so it is removed before the result is
            // judged, whether the run succeeded or not.
            try
            {
                File.Delete(tempResultPath);
            }
            catch
            {
                // 一時ファイルの削除失敗は無視する。
            }

            if (!success)
            {
                lblStatus.Text = T("エラー", "Error");
                // Shows the ERROR text if the file supplied one, otherwise a generic message.
                lblInfo.Text = string.IsNullOrWhiteSpace(error) ? T("処理を完了できませんでした。", "Processing could not be completed.") : error;
                Log("[ERROR] " + lblInfo.Text);
                return;
            }

            progressBar.Value = 100;
            lblStatus.Text = T("完了", "Completed");
            // Example: PROCESSED 40, TOTAL 42, FOUND 310 and MISSING 3 give "Processed: 40/42
            // files   Found: 310   Missing: 3".
            lblInfo.Text = string.Format(T("処理: {0}/{1} ファイル　存在画像: {2}　不足画像: {3}", "Processed: {0}/{1} files   Found: {2}   Missing: {3}"), processed, total, found, missing);
            btnOpenReport.Enabled = !string.IsNullOrWhiteSpace(lastReportPath);
            // These titles use the MISSING and DUPLICATE values from the file; ApplyLanguage
            // instead recounts the list rows when the language changes.
            tabMissing.Text = string.Format(T("不足画像 ({0})", "Missing Images ({0})"), missing);
            tabDuplicate.Text = string.Format(T("同名画像 ({0})", "Duplicate Names ({0})"), duplicate);

            Log(T("[INFO] チェックが完了しました。", "[INFO] Check completed."));
            Log(string.Format(T("[INFO] 処理ファイル: {0} / 存在画像: {1} / 不足画像: {2}", "[INFO] Processed files: {0} / Found: {1} / Missing: {2}"), processed, found, missing));
            Log(T("[INFO] レポート: ", "[INFO] Report: ") + lastReportPath);

            // Brings the missing-image list forward only when there is something in it; otherwise
            // the log stays selected.
            if (missing > 0)
            {
                tabs.SelectedTab = tabMissing;
            }

            MessageBox.Show(this, string.Format(T("画像チェックが完了しました。\r\n\r\n処理ファイル数: {0}\r\n存在画像数: {1}\r\n不足画像数: {2}\r\n同名画像: {3}", "Image check completed.\r\n\r\nProcessed files: {0}\r\nImages found: {1}\r\nMissing images: {2}\r\nDuplicate names: {3}"), processed, found, missing, duplicate), T("チェック完了", "Check Complete"), MessageBoxButtons.OK, missing > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        /// <summary>
        /// The report path may point to a file that was removed after the run, so its existence is
        /// checked again before launching.
        /// </summary>
        private void btnOpenReport_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(lastReportPath))
            {
                return;
            }

            if (!File.Exists(lastReportPath))
            {
                MessageBox.Show(this, T("レポートファイルが見つかりません。", "Report file was not found."), T("確認", "Confirm"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // With shell execute, a document path opens in the program associated with its
                // file type.
                ProcessStartInfo psi = new ProcessStartInfo(lastReportPath);

                // Mono's shell execute starts no associated program for a document, so under
                // Linux the report is handed to xdg-open, the desktop's opener.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // The quotes keep a path that contains spaces as a single argument.
                    psi = new ProcessStartInfo("xdg-open", "\"" + lastReportPath + "\"");
                }

                psi.UseShellExecute = true;
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Any launch failure is shown with its message instead of ending the program.
                MessageBox.Show(this, T("レポートを開けませんでした。\r\n", "Could not open the report.\r\n") + ex.Message, T("エラー", "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
