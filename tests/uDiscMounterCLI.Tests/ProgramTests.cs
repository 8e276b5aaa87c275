/*
 * Integration tests that start the built CLI under mono and drive it through standard input and
 * output. A stub engine comes first on PATH, and ISOCMD_STATE points it at a state file in a
 * per-test temporary directory. Engine calls the same stub directly, both to set drives up before
 * Run and to print what it holds afterwards. Tests judge an effect by comparing that printed
 * state, and judge a message by checking the program's output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace uDiscMounterCLI.Tests
{
    /// <summary>
    /// Runs the built uDiscMounterCLI.exe under mono with stubs/ first on PATH and a fresh engine
    /// state for each test, types the given lines on standard input and reads standard output.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Found once for the whole class by walking up from the test binary's folder until
        /// src/uDiscMounterCLI.csproj exists. If no ancestor has it, GetDirectoryName reaches null
        /// and Path.Combine throws, so the class cannot initialise.
        /// </summary>
        private static readonly string Root = FindRoot();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory and state
        /// file; Dispose deletes it recursively.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("udm").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static string FindRoot()
        {
            string d = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "src", "uDiscMounterCLI.csproj")))
                d = Path.GetDirectoryName(d);
            return d;
        }

        string Exec(string file, string input, string[] args)
        {
            var psi = new ProcessStartInfo(file)
            {
                RedirectStandardInput  = true,
                RedirectStandardOutput = true,
                UseShellExecute        = false
            };
            foreach (string a in args)
                psi.ArgumentList.Add(a);
            // The ':' separator assumes a Unix-style PATH; putting stubs first makes the stub
            // isocmd.exe shadow any other on the path.
            psi.Environment["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            psi.Environment["ISOCMD_STATE"] = Path.Combine(dir, "state");

            using (var proc = Process.Start(psi))
            {
                // Standard input is closed after the lines are written, so any further read by the
                // program sees end of input instead of blocking.
                proc.StandardInput.Write(input);
                proc.StandardInput.Close();
                // Reading starts asynchronously so the output pipe keeps draining while
                // WaitForExit waits up to 30 seconds.
                var output = proc.StandardOutput.ReadToEndAsync();
                if (!proc.WaitForExit(30000))
                {
                    // Kill(true) also ends child processes; the failure message carries whatever
                    // was printed before the kill.
                    proc.Kill(true);
                    Assert.Fail(file + " did not end; it printed:\n" + output.Result);
                }
                return output.Result;
            }
        }

        // The program, as the README starts it; every command-line path waits for one Enter.
        string Run(string input, params string[] args)
        {
            // The executable path goes first so mono receives it as its own argument. For example,
            // Run("\n", "mount", a) becomes mono with [exe, "mount", a].
            string[] all = new string[args.Length + 1];
            all[0] = Path.Combine(Root, "src", "bin", "Debug", "net48", "uDiscMounterCLI.exe");
            args.CopyTo(all, 1);
            return Exec("mono", input, all);
        }

        // The engine stand-in, to set up drives and to read what it holds.
        string Engine(params string[] args)
        {
            // The stub gets empty input, since only its arguments and the shared state file
            // matter.
            return Exec(Path.Combine(Root, "stubs", "isocmd.exe"), "", args);
        }

        string Image(string name)
        {
            string path = Path.Combine(dir, name);
            // The content is arbitrary; the program only needs the file to exist and have a
            // recognised extension.
            File.WriteAllText(path, "image");
            return path;
        }

        [Fact]
        public void HelpPrintsTheCommandReferenceAndWaits()
        {
            string output = Run("\n", "help");
            Assert.Contains("uDiscMounter CLI - Command Reference", output);
            Assert.Contains("eject <drive|all>", output);
            Assert.Contains("SUPPORTED FORMATS", output);
            Assert.EndsWith("Press Enter to exit...", output);
        }

        [Fact]
        public void ListNumbersTheDrives()
        {
            // Two drives are set up, which the assertions show as lettered E: and F:.
            Engine("-number", "2");
            string output = Run("\n", "list");
            Assert.Contains("[1]  E:", output);
            Assert.Contains("[2]  F:", output);
            Assert.Contains("Total: 2 drive(s).", output);
        }

        [Fact]
        public void SetChangesTheDriveCountUnlessItIsAlreadySo()
        {
            Assert.Contains("Virtual drive count set to 3.", Run("\n", "set", "3"));
            Assert.StartsWith("DriveLetters=[E, F, G]", Engine("-print"));

            Assert.Contains("already set to 3. No changes needed.", Run("\n", "number", "3"));
        }

        [Fact]
        public void MountGoesToTheFirstDriveOrTheOneChosen()
        {
            Engine("-number", "3");
            string a = Image("a.iso"), b = Image("b.iso"), c = Image("c.iso");

            // With no drive named, E: is chosen; "f" shows letters match regardless of case, and
            // "3" shows a number picks the third drive, G:.
            Assert.Contains("auto-selected: E:", Run("\n", "mount", a));
            Assert.Contains("mounted successfully to drive F:", Run("\n", "mount", b, "f"));
            Assert.Contains("mounted successfully to drive G:", Run("\n", "mount", c, "3"));
            Assert.Equal("DriveLetters=[E, F, G]\nE: = " + a + "\nF: = " + b + "\nG: = " + c + "\n", Engine("-print"));
        }

        [Fact]
        public void EjectClearsOneDriveOrAllOfThem()
        {
            Engine("-number", "3");
            Engine("-mount", "E:", Image("a.iso"));
            Engine("-mount", "F:", Image("b.iso"));
            Engine("-mount", "G:", Image("c.iso"));

            Assert.Contains("Drive F: ejected successfully.", Run("\n", "eject", "F:"));

            // F: is empty now: its failure is reported and G: is still ejected.
            string output = Run("\n", "eject", "ALL");
            Assert.Contains("Drive E: ejected successfully.", output);
            Assert.Contains("Failed to eject drive F:.", output);
            Assert.Contains("Drive G: ejected successfully.", output);
            // Only the drive list remains, meaning every mapping was cleared.
            Assert.Equal("DriveLetters=[E, F, G]\n", Engine("-print"));
        }

        [Fact]
        public void DragAndDropMountsTheImagesInOrderAndSkipsTheRest()
        {
            Engine("-number", "2");
            string a = Image("a.iso"), b = Image("b.bin"), c = Image("c.img");
            string notes = Image("notes.txt"), missing = Path.Combine(dir, "missing.iso");

            // Files are taken in order: a goes to E: and b to F:. notes.txt and the missing path
            // are reported and skipped, and c.img finds no drive left.
            string output = Run("\n", a, notes, missing, b, c);
            Assert.Contains("\"notes.txt\" - unsupported disc image format.", output);
            Assert.Contains("\"" + missing + "\" - file not found.", output);
            Assert.Contains("Not enough virtual drives to mount: c.img", output);
            Assert.Equal("DriveLetters=[E, F]\nE: = " + a + "\nF: = " + b + "\n", Engine("-print"));
        }

        [Fact]
        public void MenuRunsEachOptionUntilExit()
        {
            string a = Image("a.iso");
            // Traced by the assertions: 4 then 2 sets two drives; 1 with 2 and a mounts to F:; 3
            // lists it; 1 with E: and a mounts to E:; 2 with F ejects F:; 7 is rejected; 5 and 6
            // follow. Each bare newline answers a pause.
            string input = "4\n2\n\n" + "1\n2\n" + a + "\n\n" + "3\n\n" + "1\nE:\n" + a + "\n\n"
                + "2\nF\n\n" + "7\n\n" + "5\n\n" + "6\n";

            string output = Run(input);
            Assert.Contains("Virtual drive count set to 2.", output);
            Assert.Contains("mounted successfully to drive F:", output);
            Assert.Contains("->  F:", output);
            Assert.Contains("Drive F: ejected successfully.", output);
            Assert.Contains("\"7\" is not a valid option. Please enter 1 to 6.", output);
            Assert.Contains("MENU OPTIONS", output);
            Assert.EndsWith("Goodbye!\n", output);
            Assert.Equal("DriveLetters=[E, F]\nE: = " + a + "\n", Engine("-print"));
        }

        [Theory]
        [InlineData("No virtual drives are configured on this system.", 0, "eject", "all")]
        [InlineData("Virtual drive \"H:\" was not found.", 2, "mount", "{a}", "H:")]
        [InlineData("Virtual drive \"3\" was not found.", 2, "eject", "3")]
        [InlineData("File not found: \"{dir}/missing.iso\"", 2, "mount", "{dir}/missing.iso")]
        [InlineData("\"notes.txt\" is not a supported disc image format.", 2, "mount", "{dir}/notes.txt")]
        [InlineData("\"27\" is not a valid number. Please enter a value between 1 and 26.", 2, "set", "27")]
        [InlineData("Unknown command: \"mnt\"", 2, "mnt")]
        public void MistakesAreReportedAndChangeNothing(string message, int drives, params string[] args)
        {
            // A count of 0 leaves the engine unconfigured, which the first case needs.
            if (drives > 0)
                Engine("-number", drives.ToString());
            string a = Image("a.iso");
            Image("notes.txt");
            // Placeholders are replaced in place, because the paths exist only in this test's
            // directory.
            for (int i = 0; i < args.Length; i++)
                args[i] = args[i].Replace("{a}", a).Replace("{dir}", dir);
            // Comparing this snapshot with the state after the run proves the mistaken command
            // changed nothing.
            string before = Engine("-print");

            string output = Run("\n", args);
            // Each error is expected after the "[ERROR]" tag followed by three spaces, and {dir}
            // in the message is expanded the same way as in the arguments.
            Assert.Contains("[ERROR]   " + message.Replace("{dir}", dir), output);
            Assert.EndsWith("Press Enter to exit...", output);
            Assert.Equal(before, Engine("-print"));
        }
    }
}
