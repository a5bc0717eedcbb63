using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PaddyDotNet.Tests
{
    /// <summary>
    /// Writes window trees for the user32 stand-in (stubs/user32) and points it at them.
    /// </summary>
    static class Lightroom
    {
        /// <summary>
        /// Lightroom's main frame with AfxWnd100u number marker the only visible one, panel
        /// AfxWnd100u windows under AfxWnd100u 313, the controls given as "class number text"
        /// (each class filled up to its highest number), and the "Paddy.exe" window.
        /// </summary>
        public static void Show(int marker, int panel, params string[] controls)
        {
            var lines = new List<string> { "0 AgWinMainFrame 1 1 Lightroom" };
            for (int i = 1; i <= Math.Max(722, 313 + panel); i++)
            {
                lines.Add((i > 313 && i <= 313 + panel ? 2 : 1) + " AfxWnd100u " + (i == marker ? 1 : 0) + " 1");
            }
            foreach (var group in controls.Select(c => (c + " ").Split(new[] { ' ' }, 3)).GroupBy(c => c[0]))
            {
                for (int n = 1; n <= group.Max(c => int.Parse(c[1])); n++)
                {
                    string[] control = group.LastOrDefault(c => int.Parse(c[1]) == n);
                    lines.Add("1 " + group.Key + " 1 1 " + (control == null ? "" : control[2].TrimEnd()));
                }
            }
            lines.Add("0 Paddy 1 1 Paddy.exe");
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("PADDY_WINDOWS", file);
        }

        /// <summary>
        /// Develop on a raw photo under process 2012 with panel AfxWnd100u windows in the HSL /
        /// Color / B&W panel, each Edit from 169 to 280 showing its own number, then the controls
        /// given.
        /// </summary>
        public static void ShowDevelop(int panel, params string[] controls)
        {
            Show(722, panel, new[] { "ComboBox 26 P2012", "Edit 168 IMG_0001.CR2" }.Concat(Enumerable.Range(169, 112).Select(n => "Edit " + n + " " + n)).Concat(controls).ToArray());
        }
    }
}
