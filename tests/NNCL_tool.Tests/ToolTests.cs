/*
 * Runs the built NNCLtool as a separate dotnet process against a device process started from a
 * Python script, then checks the tool's standard output and the log it writes. Each test gets its
 * own temporary directory, which is the tool's working directory and holds the tty path, so logs
 * and devices are not shared between tests. The cases cover direct mode with port settings and a
 * command as arguments, console mode fed through standard input, a command file, a malformed byte,
 * a silent device and the history log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace NNCLcl.Tests
{
    public class ToolTests
    {
        string dir = Directory.CreateTempSubdirectory("nncl").FullName;
        string tty => Path.Combine(dir, "tty");

        //runs the built NNCLtool in dir against the stand-in device linked at dir/tty
        string run(bool silent, string input, params string[] args)
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the build output folder until a folder holding stubs/nncl_device.py is
            // found.
            while (!File.Exists(Path.Combine(root, "stubs", "nncl_device.py")))
                root = Path.GetDirectoryName(root);
            Process device = Process.Start("python3", new[] { Path.Combine(root, "stubs", "nncl_device.py"), tty, silent ? "--silent" : "" });
            try
            {
                // Polls for up to about five seconds (100 × 50 ms) for the device to create tty,
                // and starts the tool after that even if tty never appears.
                for (int i = 0; i < 100 && !File.Exists(tty); i++)
                    Thread.Sleep(50);
                ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
                info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "NNCLtool.dll"));
                foreach (string arg in args)
                    info.ArgumentList.Add(arg);
                Process tool = Process.Start(info);
                tool.StandardInput.Write(input);
                tool.StandardInput.Close();
                string output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                return output;
            }
            finally
            {
                // Killed in finally so the device process ends even when the tool run throws.
                device.Kill();
            }
        }

        [Fact]
        public void directModePrintsReply()
        {
            string output = run(false, "", tty + " 9600 8n2 1000", "01 C0 DB 02");
            Assert.Contains("02 DB C0 01", output);
            Assert.Contains("done in", output);
        }

        [Fact]
        public void consoleModeSetsPortAndSends()
        {
            string output = run(false, "set comport " + tty + " 9600 8n2\n0a 0B\nset\nexit\n");
            Assert.Contains("0B 0A", output);
            Assert.Contains("comport: " + tty, output);
        }

        [Fact]
        public void fileModeRunsLinesInOrder()
        {
            string file = Path.Combine(dir, "cmds.txt");
            File.WriteAllText(file, "set comport " + tty + " 9600 8n2\n01 02\n\nsleep 10\n03 04 05\n");
            string output = run(false, "", file);
            // A range from 0 up to the position of the second reply proves that the first reply is
            // present and comes earlier.
            Assert.InRange(output.IndexOf("02 01"), 0, output.IndexOf("05 04 03"));
        }

        [Fact]
        public void badByteIsNamedAndNotSent()
        {
            string output = run(false, "", tty + " 9600 8n2 1000", "01 zz");
            Assert.Contains("zz", output);
            Assert.DoesNotContain("done in", output);
            // Checks that no log file was written for the rejected command.
            Assert.False(File.Exists(Path.Combine(dir, "nnclTool.log.txt")));
        }

        [Fact]
        public void silentDeviceTimesOut()
        {
            string output = run(true, "", tty + " 9600 8n2 200", "01");
            Assert.Contains("error System.TimeoutException", output);
        }

        [Fact]
        public void historyLogHoldsRequestAndAnswer()
        {
            run(false, "", tty + " 9600 8n2 1000", "01 02");
            string log = File.ReadAllText(Path.Combine(dir, "nnclTool.log.txt"));
            Assert.Contains("\treq\t01 02", log);
            Assert.Contains("\tans\t02 01", log);
        }
    }
}
