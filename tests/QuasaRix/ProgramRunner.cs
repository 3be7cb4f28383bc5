/*
 * Runs QuasaRix.exe as a process of its own under mono, inside a virtual X display from xvfb-run,
 * with HOME set to a fresh temp folder so the program's files land under Home/.config/QuasaRix.
 * Run writes a bash script that defines helper functions, starts the program in the background and
 * runs each step; if a step fails, the script kills the program and exits 99, otherwise it waits
 * for the program and passes on its exit code. WriteConfig fills the folder before a run and Read
 * fetches files after it. timeout ends the whole run once the given seconds have passed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ProgramTests
{
    /// <summary>
    /// Starts QuasaRix.exe as a user does, on a display of its own, and answers its windows with
    /// xdotool: each step is a line of bash, with wait_window NAME, key KEYS, press CONTROL_TEXT and click X Y (in the last window found) at hand.
    /// </summary>
    internal sealed class ProgramRunner
    {
        internal readonly string Home = Path.Combine(Path.GetTempPath(), "quasarix-home-" + Guid.NewGuid().ToString("N"));
        internal string Folder { get { return Path.Combine(Home, ".config", "QuasaRix"); } }
        internal string Output;

        internal ProgramRunner()
        {
            Directory.CreateDirectory(Folder);
        }

        internal void WriteConfig(string baxnummer, string terminalType)
        {
            // The values are placed into the XML as they are, without escaping, so they must not
            // contain XML markup characters.
            File.WriteAllText(Path.Combine(Folder, "config.xml"),
                "<?xml version=\"1.0\"?><Config><Baxnummer>" + baxnummer + "</Baxnummer><BetalingsterminalPort>COM1</BetalingsterminalPort>" +
                "<Baudrate>115200</Baudrate><TerminalType>" + terminalType + "</TerminalType><MyWebLogClubId>404</MyWebLogClubId></Config>");
        }

        internal string Read(string file)
        {
            string path = Path.Combine(Folder, file);
            // A missing file reads as an empty string, so a Contains assertion fails instead of
            // throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        internal int Run(string words, int seconds, params string[] steps)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(ProgramRunner).Assembly.Location), "QuasaRix.exe");
            StringBuilder script = new StringBuilder();
            // wait_window tries 150 times, 0.2 s apart, for a window whose name matches the
            // pattern $1, keeps the last match in w for click, and waits 0.5 s once found; on no
            // match it prints a line and fails.
            script.AppendLine("wait_window() { for i in $(seq 150); do w=$(xdotool search --name \"$1\" 2>/dev/null | tail -1); [ -n \"$w\" ] && sleep 0.5 && return 0; sleep 0.2; done; echo \"no window $1\"; return 1; }");
            script.AppendLine("key() { xdotool key \"$@\"; }");
            // press clicks 8,8 inside the last window whose name matches, relying on the control
            // being found as a window named by its text.
            script.AppendLine("press() { b=$(xdotool search --name \"$1\" | tail -1); xdotool mousemove --window $b 8 8 click 1; sleep 0.5; }");
            // click reads w's X and Y through getwindowgeometry --shell and clicks at the offset
            // from that corner; for example, click 28 33 on a window at 100,50 clicks 128,83.
            script.AppendLine("click() { eval $(xdotool getwindowgeometry --shell $w); xdotool mousemove $((X+$1)) $((Y+$2)) click 1; sleep 0.5; }");
            // Single quotes keep spaces in the exe path from splitting it; words is left unquoted
            // so that bash splits it into separate arguments, and $! keeps the program's process
            // ID for kill and wait.
            script.AppendLine("mono '" + exe + "' " + words + " & p=$!");
            foreach (string step in steps)
                script.AppendLine(step + " || { kill $p; exit 99; }");
            // wait $p makes the script end with the program's exit code.
            script.AppendLine("wait $p");
            string file = Path.Combine(Home, "run.sh");
            File.WriteAllText(file, script.ToString());

            // -a picks a free display number; if the time runs out, timeout ends the run and
            // returns 124.
            ProcessStartInfo start = new ProcessStartInfo("timeout", seconds + " xvfb-run -a -s \"-screen 0 1024x768x24\" bash " + file)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // DISPLAY is removed so the program can't reach the display of the user running the
            // tests; xvfb-run sets it for the script.
            start.EnvironmentVariables.Remove("DISPLAY");
            // The child gets the server URL that the fixture stored in AppConst, so the fixture
            // has to exist before Run.
            start.EnvironmentVariables["QUASARIX_MYWEBLOG_URL"] = Quasarix.AppConst.myWebLogServiceUrl;
            using (Process process = Process.Start(start))
            {
                // Output holds stdout followed by stderr and serves as the failure message in the
                // assertions.
                Output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
