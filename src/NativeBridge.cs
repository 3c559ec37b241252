/*
 * Checks the image references in a TyranoScript project's scenario files against the image files
 * in the project folder. Run first gathers every image under the folder as a lower-case,
 * slash-separated relative key. It then walks each .ks file under the scenario folder line by
 * line, takes the attribute values that end in an image extension and looks each one up among the
 * keys. A reference that matches no key is listed as missing, and one that matches keys in more
 * than one folder is listed as a duplicate name. The counts and lists go both to a timestamped
 * report and to the result file, whose last line is SUCCESS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TyranoPicChecker
{
    /// <summary>
    /// The image check that MainForm runs on its worker thread. It writes the result file that
    /// worker_Completed reads: UTF-8, one KEY&lt;tab&gt;VALUE a line.
    /// </summary>
    public static class NativeBridge
    {
        /// <summary>
        /// Matched case-insensitively against the end of a string, for files on disk and for
        /// attribute values alike, so "Room.JPG" counts and "room.jpg.bak" does not.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" };

        // A tag is "[tag ...]" anywhere in a line; a line "@tag ..." is one tag as a whole.
        private static readonly Regex TagPattern = new Regex(@"\[([^\]]*)\]");

        // An attribute is name=value, the value quoted with " or ' or bare.
        private static readonly Regex AttributePattern = new Regex(@"\w+\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s\]]+))");

        private static bool IsImage(string path)
        {
            return Array.Exists(ImageExtensions, extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns true only when both lists were built and the report written; any exception
        /// before that, such as a folder without a scenario subfolder, becomes an ERROR line and
        /// false.
        /// </summary>
        public static bool Run(string folder, string resultPath)
        {
            StringBuilder result = new StringBuilder();
            bool success = false;

            try
            {
                string scenarioFolder = Path.Combine(folder, "scenario");
                // Sorted, so that the lists and the report keep one order from run to run.
                string[] scenarios = Directory.GetFiles(scenarioFolder, "*.ks", SearchOption.AllDirectories);
                Array.Sort(scenarios, StringComparer.OrdinalIgnoreCase);

                // Every image file under the folder, as its path relative to the folder, and beside
                // it the same path with "/" and in lower case, which the references are matched to.
                List<string> images = new List<string>();
                List<string> keys = new List<string>();
                // The whole folder is searched, the scenario folder included, so an image placed
                // beside the scripts is found too.
                string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);

                foreach (string file in files)
                {
                    if (IsImage(file))
                    {
                        // Cutting off the folder's length and then any leading separator works
                        // whether or not folder ends in one: "C:\data" with
                        // "C:\data\bgimage\room.jpg" gives "bgimage\room.jpg", key
                        // "bgimage/room.jpg".
                        images.Add(file.Substring(folder.Length).TrimStart('\\', '/'));
                        keys.Add(images[images.Count - 1].Replace('\\', '/').ToLowerInvariant());
                    }
                }

                int processed = 0;
                int found = 0;
                List<string> missingItems = new List<string>();
                List<string> duplicateItems = new List<string>();

                foreach (string scenario in scenarios)
                {
                    string[] lines = null;
                    // Relative to the scenario folder with the platform's separator, for example
                    // "sub\next.ks" on Windows.
                    string name = scenario.Substring(scenarioFolder.Length).TrimStart('\\', '/');

                    try
                    {
                        lines = File.ReadAllLines(scenario, Encoding.UTF8);
                    }
                    catch
                    {
                        // 読めないシナリオは飛ばす。
                        continue;
                    }

                    // Counted only after a successful read, so PROCESSED falls below TOTAL by the
                    // number of skipped files.
                    processed++;

                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Trimmed first, so an indented ";" or "@" line is still taken as a
                        // comment or a single tag; a comment line gives no references even when it
                        // holds bracketed tags.
                        string line = lines[i].TrimStart();
                        List<string> tags = new List<string>();

                        if (line.StartsWith(";"))
                        {
                            continue;
                        }

                        if (line.StartsWith("@"))
                        {
                            tags.Add(line.Substring(1));
                        }
                        else
                        {
                            foreach (Match tag in TagPattern.Matches(line))
                            {
                                tags.Add(tag.Groups[1].Value);
                            }
                        }

                        foreach (string tag in tags)
                        {
                            // Every attribute is read, not only storage; values that are not image
                            // names, such as "500" or "sub/next.ks", are dropped by IsImage below.
                            foreach (Match attribute in AttributePattern.Matches(tag))
                            {
                                // Only one of the three value groups takes part in a match.
                                string image = attribute.Groups[1].Value + attribute.Groups[2].Value + attribute.Groups[3].Value;

                                if (!IsImage(image))
                                {
                                    continue;
                                }

                                string wanted = image.Replace('\\', '/').ToLowerInvariant();
                                List<string> locations = new List<string>();

                                for (int j = 0; j < keys.Count; j++)
                                {
                                    // Both sides are already lower case with "/", so Ordinal
                                    // suffices; the leading "/" keeps the match to whole path
                                    // parts, so "chara/akane.png" matches
                                    // "fgimage/chara/akane.png" but "akane.png" does not match
                                    // "fgimage/xakane.png".
                                    if (keys[j] == wanted || keys[j].EndsWith("/" + wanted, StringComparison.Ordinal))
                                    {
                                        // Only the folder is kept; for an image lying directly in
                                        // the project folder it is an empty string.
                                        locations.Add(Path.GetDirectoryName(images[j]));
                                    }
                                }

                                if (locations.Count == 0)
                                {
                                    // Fields are separated by "|", and the line number is 1-based.
                                    missingItems.Add(name + "|" + (i + 1) + "|" + image);
                                    continue;
                                }

                                // Counts references, not files: the same image used on two lines
                                // counts twice.
                                found++;

                                if (locations.Count > 1)
                                {
                                    // One entry per reference, with the match count and the
                                    // folders in sorted file order, for example
                                    // "sub\next.ks|2|akane.png|2|fgimage\chara | image".
                                    duplicateItems.Add(name + "|" + (i + 1) + "|" + image + "|" + locations.Count + "|" + string.Join(" | ", locations));
                                }
                            }
                        }
                    }
                }

                // The report goes beside the result file, under a name with the date and time.
                string reportPath = Path.Combine(Path.GetDirectoryName(resultPath), "TyranoPicChecker_Report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
                StringBuilder report = new StringBuilder();
                report.AppendLine("TyranoScript Image Check Report");
                report.AppendLine("Folder: " + folder);
                report.AppendLine("Scenario files: " + processed + "/" + scenarios.Length);
                report.AppendLine("Found: " + found);
                report.AppendLine("Missing: " + missingItems.Count);
                report.AppendLine("Duplicate names: " + duplicateItems.Count);
                report.AppendLine();
                report.AppendLine("[Missing Images] scenario|line|image");
                missingItems.ForEach(item => report.AppendLine(item));
                report.AppendLine();
                report.AppendLine("[Duplicate Names] scenario|line|name|count|locations");
                duplicateItems.ForEach(item => report.AppendLine(item));
                File.WriteAllText(reportPath, report.ToString(), Encoding.UTF8);

                // Counts come first, then one ITEM or DUPITEM line per list entry, holding the
                // same "|" fields as the report.
                result.AppendLine("TOTAL\t" + scenarios.Length);
                result.AppendLine("PROCESSED\t" + processed);
                result.AppendLine("FOUND\t" + found);
                result.AppendLine("MISSING\t" + missingItems.Count);
                result.AppendLine("DUPLICATE\t" + duplicateItems.Count);
                result.AppendLine("REPORT\t" + reportPath);
                missingItems.ForEach(item => result.AppendLine("ITEM\t" + item));
                duplicateItems.ForEach(item => result.AppendLine("DUPITEM\t" + item));
                success = true;
            }
            catch (Exception ex)
            {
                // チェック中の失敗はフォームにメッセージとして返す。
                result.AppendLine("ERROR\t" + ex.Message);
            }

            // Appended on both paths out of the try, so SUCCESS is the last line, following an
            // ERROR line on failure.
            result.AppendLine("SUCCESS\t" + (success ? "1" : "0"));
            // Only a failure to write the result file leaves Run as an exception (e.Error).
            File.WriteAllText(resultPath, result.ToString(), Encoding.UTF8);
            return success;
        }
    }
}
