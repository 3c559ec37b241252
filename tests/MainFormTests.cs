/*
 * Runs MainForm end to end in a private temporary folder. Each test opens the form, fills in the
 * folder box and presses buttons through Click, which pumps messages, closes every message box as
 * it appears and records it in boxes. MakeData builds a small project whose expected outcome is
 * two processed scenarios, four found references, one missing image and one duplicate name. The
 * last test calls NativeBridge.Run directly to check the result file written on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TyranoPicChecker;
using Xunit;

namespace TyranoPicChecker.Tests
{
    /// <summary>
    /// Drives the real MainForm as a user does, with the settings in a folder of each test's own.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// A new folder per test, since xUnit builds a fresh instance of the class for each test.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "TyranoPicCheckerTests_" + Guid.NewGuid().ToString("N"));
        // Each message box that appeared, as "caption: text".
        private readonly List<string> boxes = new List<string>();

        public MainFormTests()
        {
            Directory.CreateDirectory(root);
            // On Unix, .NET takes SpecialFolder.LocalApplicationData from XDG_DATA_HOME, so the
            // settings files that SettingsFile names land inside root.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "settings"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Shows the form and pumps pending messages once, so it has finished loading before a test
        /// reads its controls.
        /// </summary>
        private static MainForm Open()
        {
            MainForm form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// The index counts only controls of type T directly in parent, in Controls order:
        /// Get&lt;Button&gt;(form, 1) is the start button and Get&lt;Label&gt;(form, 3) the status
        /// label.
        /// </summary>
        private static T Get<T>(Control parent, int index) where T : Control
        {
            return parent.Controls.OfType<T>().ElementAt(index);
        }

        private static ListView List(MainForm form, int tab)
        {
            return (ListView)Get<TabControl>(form, 0).TabPages[tab].Controls[0];
        }

        private static string[] Rows(ListView list)
        {
            // Joins each row's cells with "|", the separator of the report items, so one expected
            // string serves both.
            return list.Items.Cast<ListViewItem>().Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
        }

        private static string SettingsFile(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TyranoPicChecker", name);
        }

        /// <summary>
        /// Clicks a button and pumps messages until no check runs and no message box is open,
        /// closing each box and keeping its caption and text.
        /// </summary>
        private void Click(MainForm form, Button button)
        {
            // Started before the click because a message box raised by the click is modal:
            // PerformClick does not return until the box closes, and this timer, ticking inside
            // the box's message loop, is what closes it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).ToList())
                {
                    // Reads the box's text from a non-public field; a box type without that field
                    // is recorded with empty text.
                    FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    boxes.Add(box.Text + ": " + (text == null ? "" : text.GetValue(box)));
                    box.Close();
                }
            };
            timer.Start();
            button.PerformClick();

            DateTime until = DateTime.Now.AddSeconds(30);

            // Waits while the start button is disabled or any form besides the main one is open,
            // for 30 seconds at most, so a hung check fails the assertions instead of blocking the
            // run.
            while ((!Get<Button>(form, 1).Enabled || Application.OpenForms.Count > 1) && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            timer.Stop();
        }

        /// <summary>
        /// A data folder with two scenarios: an image that is there (once as "BGIMAGE\room.jpg"), one
        /// in a subfolder, one that is missing, one whose name stands in two folders, one in a
        /// comment line and a jump to a .ks file.
        /// </summary>
        private string MakeData()
        {
            string data = Path.Combine(root, "data");
            Directory.CreateDirectory(Path.Combine(data, "scenario", "sub"));
            Directory.CreateDirectory(Path.Combine(data, "bgimage"));
            Directory.CreateDirectory(Path.Combine(data, "fgimage", "chara"));
            Directory.CreateDirectory(Path.Combine(data, "image"));
            File.WriteAllText(Path.Combine(data, "bgimage", "room.jpg"), "");
            File.WriteAllText(Path.Combine(data, "fgimage", "chara", "akane.png"), "");
            File.WriteAllText(Path.Combine(data, "image", "akane.png"), "");
            // Expected: room.jpg found through the suffix "/room.jpg", chara/akane.png found only
            // in fgimage/chara, and the comment line and the .ks jump ignored.
            File.WriteAllLines(Path.Combine(data, "scenario", "first.ks"), new[]
            {
                "*start",
                "[bg storage=\"room.jpg\" time=500]",
                "; [bg storage=\"commented.png\"]",
                "@chara_show storage=chara/akane.png",
                "[jump storage=\"sub/next.ks\"]",
            });
            File.WriteAllLines(Path.Combine(data, "scenario", "sub", "next.ks"), new[]
            {
                "[image storage='nothere.png' layer=1][bg storage=BGIMAGE\\room.jpg]",
                "@image storage=akane.png",
            });
            return data;
        }

        /// <summary>
        /// Returns the form once the check and all its message boxes are done; the caller disposes
        /// it.
        /// </summary>
        private MainForm Check(string folder)
        {
            MainForm form = Open();
            Get<TextBox>(form, 0).Text = folder;
            Click(form, Get<Button>(form, 1));
            return form;
        }

        [Fact]
        public void StartsInJapaneseAndKeepsTheChosenLanguage()
        {
            using (MainForm form = Open())
            {
                Assert.Equal("TyranoScript 画像ファイルチェッカー", form.Text);
                Assert.Equal("画像チェック開始", Get<Button>(form, 1).Text);

                // Setting the index alone, with no click or pumping, retranslates every text and
                // writes "en" to language.txt.
                Get<ComboBox>(form, 0).SelectedIndex = 1;

                Assert.Equal("TyranoScript Image File Checker", form.Text);
                Assert.Equal("TyranoScript Image File Checker", Get<Label>(form, 0).Text);
                Assert.Equal("TyranoScript Project Folder", Get<Label>(form, 2).Text);
                Assert.Equal("Ready", Get<Label>(form, 3).Text);
                Assert.Equal(new[] { "Browse...", "Start Image Check", "Open Report" }, form.Controls.OfType<Button>().Select(b => b.Text));
                Assert.Equal(new[] { "Log", "Missing Images", "Duplicate Names" }, Get<TabControl>(form, 0).TabPages.Cast<TabPage>().Select(t => t.Text));
                Assert.Equal("Missing Image", List(form, 1).Columns[2].Text);
                Assert.Equal("Locations", List(form, 2).Columns[4].Text);
                Assert.Equal("en", File.ReadAllText(SettingsFile("language.txt")));
            }

            using (MainForm form = Open())
            {
                Assert.Equal(1, Get<ComboBox>(form, 0).SelectedIndex);
                Assert.Equal("TyranoScript Image File Checker", form.Text);
            }

            // Any value other than "en", here "english", leaves the next form in Japanese.
            File.WriteAllText(SettingsFile("language.txt"), "english");

            using (MainForm form = Open())
            {
                Assert.Equal("TyranoScript 画像ファイルチェッカー", form.Text);
            }
        }

        [Fact]
        public void CheckListsMissingAndDuplicateImagesAndWritesTheReport()
        {
            string missing = Path.Combine("sub", "next.ks") + "|1|nothere.png";
            // Folders follow the sorted file order, "fgimage" before "image", and Path.Combine
            // gives the platform separator the form shows.
            string duplicate = Path.Combine("sub", "next.ks") + "|2|akane.png|2|" + Path.Combine("fgimage", "chara") + " | image";

            using (MainForm form = Check(MakeData()))
            {
                // Four found references: room.jpg twice, then chara/akane.png and akane.png once
                // each.
                Assert.Equal(new[] { "チェック完了: 画像チェックが完了しました。\r\n\r\n処理ファイル数: 2\r\n存在画像数: 4\r\n不足画像数: 1\r\n同名画像: 1" }, boxes);
                Assert.Equal("完了", Get<Label>(form, 3).Text);
                Assert.Equal(new[] { missing }, Rows(List(form, 1)));
                Assert.Equal(new[] { duplicate }, Rows(List(form, 2)));
                Assert.Equal("不足画像 (1)", Get<TabControl>(form, 0).TabPages[1].Text);
                Assert.Equal("同名画像 (1)", Get<TabControl>(form, 0).TabPages[2].Text);

                string log = Get<TabControl>(form, 0).TabPages[0].Controls[0].Text;
                // Takes everything after the report label to the end of the log, so this relies on
                // that label ending the log.
                string report = log.Substring(log.IndexOf("[INFO] レポート: ") + "[INFO] レポート: ".Length).Trim();
                string text = File.ReadAllText(report);
                Assert.Contains(missing, text);
                Assert.Contains(duplicate, text);
                File.Delete(report);
            }
        }

        [Fact]
        public void StartRefusesAnEmptyFolderBoxAndAFolderWithoutScenario()
        {
            // The first click, with an empty box, and the second, on root, which has no scenario
            // folder, are each refused with a message box.
            using (MainForm form = Check(""))
            {
                Get<TextBox>(form, 0).Text = root;
                Click(form, Get<Button>(form, 1));

                Assert.Equal(new[] { "確認: 対象フォルダを選択してください。", "確認: 選択したフォルダ内に scenario フォルダがありません。" }, boxes);
                Assert.Equal("待機中", Get<Label>(form, 3).Text);
                Assert.Equal("", Get<TabControl>(form, 0).TabPages[0].Controls[0].Text);
                // A refused start neither writes the log nor remembers the folder.
                Assert.False(File.Exists(SettingsFile("last_folder.txt")));
            }
        }

        [Fact]
        public void RemembersTheLastCheckedFolderWhileItExists()
        {
            string data = MakeData();
            Check(data).Dispose();

            using (MainForm form = Open())
            {
                Assert.Equal(data, Get<TextBox>(form, 0).Text);
            }

            Directory.Delete(data, true);

            using (MainForm form = Open())
            {
                // A remembered folder that no longer exists is not put back into the box.
                Assert.Equal("", Get<TextBox>(form, 0).Text);
            }
        }

        [Fact]
        public void OpenReportHandsTheReportOnUnlessItIsGone()
        {
            // A stand-in for the desktop's opener, which writes down what it was given.
            string opened = Path.Combine(root, "opened.txt");
            string opener = Path.Combine(root, "bin", "xdg-open");
            Directory.CreateDirectory(Path.GetDirectoryName(opener));
            // The script writes its first argument to opened.txt, and the PATH change below puts
            // it ahead of any other xdg-open.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + opener).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + Environment.GetEnvironmentVariable("PATH"));

            using (MainForm form = Check(MakeData()))
            {
                Button openReport = Get<Button>(form, 2);
                Assert.True(openReport.Enabled);
                Click(form, openReport);

                // The opener runs as its own process, so the test polls for its record for up to
                // ten seconds.
                DateTime until = DateTime.Now.AddSeconds(10);

                while (!File.Exists(opened) && DateTime.Now < until)
                {
                    Thread.Sleep(50);
                }

                string report = File.ReadAllText(opened).Trim();
                Assert.StartsWith("TyranoPicChecker_Report_", Path.GetFileName(report));

                File.Delete(report);
                File.Delete(opened);
                boxes.Clear();
                Click(form, openReport);
                // Gives an opener time to write if one were started anyway, so the check that
                // opened.txt stays absent means something.
                Thread.Sleep(1000);

                Assert.Equal(new[] { "確認: レポートファイルが見つかりません。" }, boxes);
                Assert.False(File.Exists(opened));
            }
        }

        [Fact]
        public void CheckThatFailsWritesTheErrorInsteadOfThrowing()
        {
            string result = Path.Combine(root, "result.txt");

            // A folder that does not exist fails at the scenario lookup, before any report is
            // written.
            Assert.False(NativeBridge.Run(Path.Combine(root, "gone"), result));

            string[] lines = File.ReadAllLines(result);
            // Only ERROR and SUCCESS lines, since the counts are appended after the report is
            // written.
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("ERROR\t", lines[0]);
            Assert.Equal("SUCCESS\t0", lines[1]);
        }
    }
}
