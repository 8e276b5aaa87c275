/*
 * Runs a console front end that mounts, ejects, lists and sets the count of virtual disc drives by
 * starting an external engine executable with command switches and reading its output or exit
 * code. Main picks one of two paths. With arguments, HandleCommandArgs routes to a one-shot Cmd
 * handler that ends with PauseAndExit. Without arguments, RunInteractiveMenu loops over Menu
 * handlers that end with PauseAndReturn. Both paths share one core: GetVirtualDrives asks the
 * engine for the registered drive letters, ResolveDrive maps user input onto one of them,
 * ValidateImageFile checks a path, and DoMount, DoEject and DoSetDriveNumber each start one engine
 * process and report the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace uDiscMounterCLI
{
    /// <summary>
    /// All members are static, and the only shared state is the read-only extension list and the
    /// constants. Each handler that needs drives calls GetVirtualDrives afresh instead of keeping a
    /// list. Every coloured write sets the foreground colour and then resets it, so the next output
    /// starts in the default colour.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Entries are lowercase with a leading dot because every lookup compares against
        /// Path.GetExtension(...).ToLower(), which returns that form. A path with no extension
        /// yields an empty string, which never matches. The lists printed by CmdHelp and ShowHelp
        /// are separate literal text, so an entry added here must also be added there to appear in
        /// help.
        /// </summary>
        private static readonly string[] AllowedExt = {
            ".iso", ".ashdisc", ".b6i", ".bin", ".ccd", ".cdi", ".cif", ".daa", ".dao",
            ".dmg", ".fcd", ".ima", ".img", ".isz", ".lcd", ".md1", ".mdf", ".mds", ".ncd",
            ".nrg", ".p01", ".pxi", ".tao", ".vaporcd", ".vc4", ".vcd", ".xmd",
            ".000", ".b5i", ".b5t", ".b6t", ".bif", ".bwi", ".bwt", ".c2d",
            ".cue", ".gcd", ".gi", ".uibak", ".vdi", ".xa", ".xmf"
        };

        /// <summary>
        /// The name has no directory. If starting it fails, each Do method's catch block turns the
        /// exception into an error message, and GetVirtualDrives turns it into an empty list.
        /// </summary>
        private const string ENGINE_EXE = "isocmd.exe";
        private const string APP_NAME   = "uDiscMounter CLI";
        /// <summary>
        /// Shown in the console title and spliced into the banner box, whose right border is padded
        /// by hand after it.
        /// </summary>
        private const string APP_VER    = "26.0";

        // -----------------------------------------------------------------
        static void Main(string[] args)
        {
            Console.Title = APP_NAME + " " + APP_VER;

            // Any argument at all selects one-shot command mode. The interactive menu runs only
            // when there are no arguments.
            if (args.Length > 0)
                HandleCommandArgs(args);
            else
            {
                ShowBanner();
                RunInteractiveMenu();
            }
        }

        // -----------------------------------------------------------------
        //  COMMAND-LINE ROUTER
        // -----------------------------------------------------------------
        static void HandleCommandArgs(string[] args)
        {
            // The banner is printed before routing, so output from every command, including
            // drag-and-drop, starts below it.
            ShowBanner();

            // Lowercased and trimmed so that MOUNT, Mount and mount all match the same case below.
            string first = args[0].ToLower().Trim();
            string ext   = Path.GetExtension(args[0]).ToLower();

            // Drag-and-drop is checked before the command names. A first argument with a supported
            // extension, or one that names an existing file, is always treated as an image even if
            // it spells a command; for example, a file called list in the current directory goes
            // to CmdDragDrop. The whole argument array, including this first entry, is passed on.
            if (Array.IndexOf(AllowedExt, ext) >= 0 || File.Exists(args[0]))
            {
                // Drag-and-drop mode
                CmdDragDrop(args);
                return;
            }

            // Several aliases share one case. Only the first argument picks the command, and each
            // handler reads its own further arguments.
            switch (first)
            {
                case "mount":
                    CmdMount(args);
                    break;
                case "eject":
                    CmdEject(args);
                    break;
                case "list":
                case "drives":
                    CmdList();
                    break;
                case "set":
                case "number":
                    CmdSet(args);
                    break;
                case "help":
                case "/?":
                case "-h":
                case "--help":
                    CmdHelp();
                    break;
                default:
                    // Unknown words are echoed as typed, then the program waits for Enter and
                    // returns, which ends Main.
                    PrintError(string.Format("Unknown command: \"{0}\"", args[0]));
                    PrintHint("Run  uDiscMounterCLI.exe help  to see available commands.");
                    PauseAndExit();
                    break;
            }
        }

        // -----------------------------------------------------------------
        //  COMMAND HANDLERS  (CLI shortcuts)
        // -----------------------------------------------------------------

        // mount <isopath> [driveletter]
        static void CmdMount(string[] args)
        {
            // Only args[1] is the image path. A path with spaces must arrive as one argument,
            // which happens when it is quoted on the command line.
            if (args.Length < 2)
            {
                PrintError("No disc image file specified.");
                PrintHint("Usage:   uDiscMounterCLI.exe mount <file> [drive]");
                PrintHint("Example: uDiscMounterCLI.exe mount \"C:\\Images\\game.iso\"");
                PrintHint("Example: uDiscMounterCLI.exe mount \"C:\\Images\\game.iso\" E:");
                PauseAndExit();
                return;
            }

            // Stray double quotes at either end are stripped in case they are still part of the
            // argument text.
            string isoPath = args[1].Trim().Trim('"');
            if (!ValidateImageFile(isoPath))
            {
                PauseAndExit();
                return;
            }

            // get available drives
            List<string> drives = GetVirtualDrives();
            // The drive query runs after file validation, so a bad path is reported first even
            // when no drives exist.
            if (drives.Count == 0)
            {
                PrintError("No virtual drives are configured on this system.");
                PrintHint("Run:  uDiscMounterCLI.exe set <number>  to add virtual drives.");
                PauseAndExit();
                return;
            }

            string selectedDrive = null;

            // A third argument goes through ResolveDrive, so it may be a letter with or without a
            // colon or a 1-based position. With drives E: and F:, both F and 2 select F:.
            // Arguments after the third are ignored.
            if (args.Length >= 3)
            {
                // drive letter passed directly e.g. E: or E
                string req = args[2].Trim();
                selectedDrive = ResolveDrive(req, drives);
                if (selectedDrive == null)
                {
                    PrintError(string.Format("Virtual drive \"{0}\" was not found.", args[2]));
                    PrintHint("Available drives: " + string.Join(", ", drives.ToArray()));
                    PrintHint("Run  uDiscMounterCLI.exe list  to see all registered drives.");
                    PauseAndExit();
                    return;
                }
            }
            else
            {
                // auto-select first drive
                selectedDrive = drives[0];
                PrintInfo("No drive specified - auto-selected: " + selectedDrive);
            }

            Console.WriteLine();
            PrintInfo("File     : " + isoPath);
            PrintInfo("Drive    : " + selectedDrive);
            Console.WriteLine();

            // DoMount prints its own success or failure. The pause follows either way.
            DoMount(selectedDrive, isoPath);
            PauseAndExit();
        }

        // eject <driveletter>   |   eject all
        static void CmdEject(string[] args)
        {
            if (args.Length < 2)
            {
                PrintError("No drive specified.");
                PrintHint("Usage:   uDiscMounterCLI.exe eject <drive|all>");
                PrintHint("Example: uDiscMounterCLI.exe eject E:");
                PrintHint("Example: uDiscMounterCLI.exe eject all");
                PauseAndExit();
                return;
            }

            List<string> drives = GetVirtualDrives();
            if (drives.Count == 0)
            {
                PrintError("No virtual drives are configured on this system.");
                PauseAndExit();
                return;
            }

            // Lowercased only to recognise the word all in any case. The single-drive lookup below
            // uses the original text, because ResolveDrive folds case itself.
            string target = args[1].Trim().ToLower();

            if (target == "all")
            {
                PrintInfo("Ejecting all virtual drives...");
                Console.WriteLine();
                // Every registered drive is ejected in list order, each with its own engine call
                // and result line. DoEject catches its own exceptions, so one failure does not
                // stop the rest.
                foreach (string d in drives)
                {
                    PrintInfo("Ejecting: " + d);
                    DoEject(d);
                }
            }
            else
            {
                string selectedDrive = ResolveDrive(args[1].Trim(), drives);
                if (selectedDrive == null)
                {
                    PrintError(string.Format("Virtual drive \"{0}\" was not found.", args[1]));
                    PrintHint("Available drives: " + string.Join(", ", drives.ToArray()));
                    PauseAndExit();
                    return;
                }

                Console.WriteLine();
                PrintInfo("Ejecting drive: " + selectedDrive);
                Console.WriteLine();
                DoEject(selectedDrive);
            }

            PauseAndExit();
        }

        // list / drives
        static void CmdList()
        {
            PrintInfo("Scanning registered virtual drives...");
            Console.WriteLine();

            List<string> drives = GetVirtualDrives();

            if (drives.Count == 0)
            {
                PrintError("No virtual drives are configured on this system.");
                PrintHint("Run:  uDiscMounterCLI.exe set <number>  to add virtual drives.");
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("  Registered virtual drives:");
                Console.ResetColor();
                // Numbers are 1-based to match the positions ResolveDrive accepts.
                for (int i = 0; i < drives.Count; i++)
                    Console.WriteLine("    [{0}]  {1}", i + 1, drives[i]);
                Console.WriteLine();
                Console.WriteLine("  Total: " + drives.Count + " drive(s).");
            }

            PauseAndExit();
        }

        // set <n>  or  number <n>
        static void CmdSet(string[] args)
        {
            if (args.Length < 2)
            {
                PrintError("No number specified.");
                PrintHint("Usage:   uDiscMounterCLI.exe set <number>");
                PrintHint("Example: uDiscMounterCLI.exe set 4");
                PauseAndExit();
                return;
            }

            int num;
            // TryParse rejects non-numeric text, and the range check keeps the value between 1 and
            // 26 inclusive. For example, 0, 27 and abc are all refused before the engine is
            // queried.
            if (!int.TryParse(args[1].Trim(), out num) || num < 1 || num > 26)
            {
                PrintError(string.Format("\"{0}\" is not a valid number. Please enter a value between 1 and 26.", args[1]));
                PauseAndExit();
                return;
            }

            List<string> current = GetVirtualDrives();
            // When the requested count equals the number of letters the engine reports, no change
            // is made. GetVirtualDrives returns an empty list when the engine cannot be queried,
            // so current.Count is then 0 and any valid number proceeds.
            if (num == current.Count)
            {
                PrintInfo("Virtual drives are already set to " + num + ". No changes needed.");
                PauseAndExit();
                return;
            }

            Console.WriteLine();
            PrintInfo("Applying new drive count: " + num);
            PrintInfo("A UAC prompt may appear - please accept it to continue.");
            Console.WriteLine();
            // DoSetDriveNumber starts the engine through the shell with elevation, which is why
            // the UAC notice is printed just before it.
            DoSetDriveNumber(num);
            PauseAndExit();
        }

        // Drag and drop: one or more image files
        static void CmdDragDrop(string[] args)
        {
            PrintInfo("Auto-mount mode detected - processing file(s)...");
            Console.WriteLine();

            List<string> validFiles = new List<string>();

            // Every argument is treated as a path. The extension is checked before existence, so
            // an unsupported name is reported by file name only, while a missing supported file is
            // reported with its full path. Bad items are skipped rather than ending the run.
            foreach (string rawArg in args)
            {
                string filePath = rawArg.Trim().Trim('"');
                string ext = Path.GetExtension(filePath).ToLower();

                if (Array.IndexOf(AllowedExt, ext) == -1)
                {
                    PrintError(string.Format("\"{0}\" - unsupported disc image format.", Path.GetFileName(filePath)));
                    continue;
                }
                if (!File.Exists(filePath))
                {
                    PrintError(string.Format("\"{0}\" - file not found.", filePath));
                    continue;
                }

                validFiles.Add(filePath);
            }

            // Stops before querying the engine when nothing usable was dropped.
            if (validFiles.Count == 0)
            {
                PrintError("No valid disc image files were found in the dropped items.");
                PauseAndExit();
                return;
            }

            List<string> drives = GetVirtualDrives();
            if (drives.Count == 0)
            {
                PrintError("No virtual drives are configured on this system.");
                PrintHint("Run:  uDiscMounterCLI.exe set <number>  to add virtual drives.");
                PauseAndExit();
                return;
            }

            // Files are paired with drives by position: the i-th valid file goes to drives[i].
            // With three valid files and two drives, the first two mount to the first and second
            // drives and the third is reported and skipped. The loop keeps going, so every later
            // extra file is reported too.
            for (int i = 0; i < validFiles.Count; i++)
            {
                if (i >= drives.Count)
                {
                    PrintError("Not enough virtual drives to mount: " + Path.GetFileName(validFiles[i]));
                    PrintHint("Use  uDiscMounterCLI.exe set <number>  to add more virtual drives.");
                    continue;
                }

                PrintInfo("Mounting  : " + validFiles[i]);
                PrintInfo("To drive  : " + drives[i]);
                DoMount(drives[i], validFiles[i]);
                Console.WriteLine();
            }

            PauseAndExit();
        }

        // help in CLI mode (prints the command reference, then waits for Enter)
        static void CmdHelp()
        {
            // Prints the reference for command mode and ends with PauseAndExit. ShowHelp is the
            // menu counterpart and goes back to the menu instead.
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("╔══════════════════════════════════════════════════════════════╗");
            Console.WriteLine("║              uDiscMounter CLI - Command Reference            ║");
            Console.WriteLine("╚══════════════════════════════════════════════════════════════╝");
            Console.ResetColor();
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("SYNTAX");
            Console.ResetColor();
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine("  uDiscMounterCLI.exe <command> [arguments]");
            Console.ResetColor();
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("COMMANDS");
            Console.ResetColor();

            // The third argument is an optional note line. Passing null, as the next entries do,
            // leaves that line out.
            WriteCmd("mount <file> [drive]",
                "Mount a disc image to a virtual drive.",
                "[drive] is optional - the first available drive is used if omitted.",
                new string[] {
                    "uDiscMounterCLI.exe mount \"C:\\Images\\game.iso\"",
                    "uDiscMounterCLI.exe mount \"C:\\Images\\game.iso\" E:"
                });

            WriteCmd("eject <drive|all>",
                "Eject a specific virtual drive, or all drives at once.",
                null,
                new string[] {
                    "uDiscMounterCLI.exe eject E:",
                    "uDiscMounterCLI.exe eject all"
                });

            WriteCmd("list",
                "Show all virtual drives registered on this system.",
                null,
                new string[] { "uDiscMounterCLI.exe list" });

            WriteCmd("set <number>",
                "Set the number of virtual drives (1-26).",
                "Requires Administrator rights. A system restart is needed.",
                new string[] { "uDiscMounterCLI.exe set 4" });

            WriteCmd("help",
                "Show this command reference.",
                null,
                new string[] { "uDiscMounterCLI.exe help" });

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("DRAG & DROP");
            Console.ResetColor();
            Console.WriteLine("  Drop disc image files onto uDiscMounterCLI.exe to mount");
            Console.WriteLine("  them automatically to the next available virtual drive.");
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine("  uDiscMounterCLI.exe \"C:\\game.iso\" \"D:\\app.iso\"");
            Console.ResetColor();
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("SUPPORTED FORMATS");
            Console.ResetColor();
            // A fixed list typed here, not generated from AllowedExt.
            Console.WriteLine("  .iso .bin .img .mdf .mds .nrg .daa .ccd .cdi .cif .dmg");
            Console.WriteLine("  .isz .dao .tao .bwi .b5i .b6i .vc4 .vcd .fcd .ima .lcd");
            Console.WriteLine("  .md1 .ncd .p01 .pxi .xmd .c2d .cue .gcd .gi .xa .xmf");
            Console.WriteLine("  .ashdisc .vaporcd .uibak .vdi .000 .b5t .b6t .bif .bwt");
            Console.WriteLine();

            PauseAndExit();
        }

        // -----------------------------------------------------------------
        //  INTERACTIVE MENU
        // -----------------------------------------------------------------
        static void RunInteractiveMenu()
        {
            // Repeats until option 6 is chosen. Every handler waits for Enter before returning,
            // and the next pass clears the screen and redraws the banner and menu.
            bool running = true;
            while (running)
            {
                Console.Clear();
                ShowBanner();

                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("──────────────────── MAIN MENU ────────────────────");
                Console.ResetColor();
                Console.WriteLine("  [1]  Mount disc image to virtual drive");
                Console.WriteLine("  [2]  Eject virtual drive");
                Console.WriteLine("  [3]  List virtual drives");
                Console.WriteLine("  [4]  Set number of virtual drives  (requires Admin)");
                Console.WriteLine("  [5]  Help");
                Console.WriteLine("  [6]  Exit");
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("────────────────────────────────────────────────────");
                Console.ResetColor();
                Console.Write("Select option [1-6]: ");

                string choice = Console.ReadLine();
                Console.WriteLine();

                // The comparison is exact, so input such as " 1" or "1." falls to the default
                // branch and the menu is shown again after the pause.
                switch (choice)
                {
                    case "1":
                        MenuMount();
                        break;
                    case "2":
                        MenuEject();
                        break;
                    case "3":
                        MenuListDrives();
                        break;
                    case "4":
                        MenuSetDriveNumber();
                        break;
                    case "5":
                        ShowHelp();
                        break;
                    case "6":
                        running = false;
                        break;
                    default:
                        PrintError(string.Format("\"{0}\" is not a valid option. Please enter 1 to 6.", choice));
                        PauseAndReturn();
                        break;
                }
            }

            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine("Goodbye!");
            Console.ResetColor();
        }

        /// <summary>
        /// The menu's help screen. It ends with its own Enter prompt instead of PauseAndReturn, and
        /// control goes back to the menu loop.
        /// </summary>
        static void ShowHelp()
        {
            Console.Clear();
            ShowBanner();

            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("╔══════════════════════════════════════════════════════════════╗");
            Console.WriteLine("║                  uDiscMounter CLI - Help                    ║");
            Console.WriteLine("╚══════════════════════════════════════════════════════════════╝");
            Console.ResetColor();
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("OVERVIEW");
            Console.ResetColor();
            Console.WriteLine("  uDiscMounter CLI lets you mount and eject disc image files");
            Console.WriteLine("  to virtual drives powered by uDiscMounter Virtual Drive Engine.");
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("SUPPORTED FORMATS");
            Console.ResetColor();
            // Same hand-typed format list as CmdHelp. Both must be kept in step with AllowedExt by
            // hand.
            Console.WriteLine("  .iso .bin .img .mdf .mds .nrg .daa .ccd .cdi .cif .dmg");
            Console.WriteLine("  .isz .dao .tao .bwi .b5i .b6i .vc4 .vcd .fcd .ima .lcd");
            Console.WriteLine("  .md1 .ncd .p01 .pxi .xmd .c2d .cue .gcd .gi .xa .xmf");
            Console.WriteLine("  .ashdisc .vaporcd .uibak .vdi .000 .b5t .b6t .bif .bwt");
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("MENU OPTIONS");
            Console.ResetColor();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("  [1] Mount disc image to virtual drive");
            Console.ResetColor();
            Console.WriteLine("      Select a drive by number or letter, then enter the");
            Console.WriteLine("      full path to the disc image file.");
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine("        Drive example:  1   or   E:");
            Console.WriteLine("        Path example:   C:\\Images\\setup.iso");
            Console.ResetColor();
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("  [2] Eject virtual drive");
            Console.ResetColor();
            Console.WriteLine("      Select a drive to unmount and eject its loaded image.");
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("  [3] List virtual drives");
            Console.ResetColor();
            Console.WriteLine("      Show all virtual drives registered on this system.");
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("  [4] Set number of virtual drives  (requires Admin)");
            Console.ResetColor();
            Console.WriteLine("      Add or reduce the number of virtual drives. Range: 1 to 26.");
            Console.WriteLine("      A system restart is required to apply changes.");
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("COMMAND-LINE USAGE");
            Console.ResetColor();
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine("  uDiscMounterCLI.exe mount \"C:\\game.iso\"");
            Console.WriteLine("  uDiscMounterCLI.exe mount \"C:\\game.iso\" E:");
            Console.WriteLine("  uDiscMounterCLI.exe eject E:");
            Console.WriteLine("  uDiscMounterCLI.exe eject all");
            Console.WriteLine("  uDiscMounterCLI.exe list");
            Console.WriteLine("  uDiscMounterCLI.exe set 4");
            Console.WriteLine("  uDiscMounterCLI.exe help");
            Console.ResetColor();
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("DRAG & DROP");
            Console.ResetColor();
            Console.WriteLine("  Drop disc image files onto uDiscMounterCLI.exe to mount");
            Console.WriteLine("  them automatically to the next available virtual drive.");
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("TIPS");
            Console.ResetColor();
            Console.WriteLine("  - If no virtual drives appear, use option [4] to add drives.");
            Console.WriteLine("  - Run as Administrator if mount or eject fails.");
            Console.WriteLine("  - Paths with spaces must be wrapped in double quotes.");
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("  Press Enter to return to the main menu...");
            Console.ResetColor();
            Console.ReadLine();
        }

        // -----------------------------------------------------------------
        //  INTERACTIVE MENU HANDLERS
        // -----------------------------------------------------------------

        static void MenuMount()
        {
            Console.Clear();
            ShowBanner();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("──────────────── MOUNT DISC IMAGE ──────────────────");
            Console.ResetColor();
            Console.WriteLine();

            // The drive list is fetched once and used both for the numbered display and for
            // ResolveDrive, so the numbers shown are exactly the positions accepted.
            List<string> drives = GetVirtualDrives();
            if (drives.Count == 0)
            {
                PrintError("No virtual drives are configured on this system.");
                PrintHint("Use option [4] to add virtual drives first.");
                PauseAndReturn();
                return;
            }

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("  Available virtual drives:");
            Console.ResetColor();
            for (int i = 0; i < drives.Count; i++)
                Console.WriteLine("    [{0}]  {1}", i + 1, drives[i]);
            Console.WriteLine();

            // The drive is chosen before the path, so an invalid selection returns to the menu
            // without asking for a file.
            Console.Write("  Select drive (number or letter, e.g. 1 or E:): ");
            string driveInput = Console.ReadLine().Trim();
            string selectedDrive = ResolveDrive(driveInput, drives);
            if (selectedDrive == null)
            {
                PrintError(string.Format("\"{0}\" is not a valid virtual drive selection.", driveInput));
                PauseAndReturn();
                return;
            }

            Console.Write("  Disc image path (or drag & drop the file here): ");
            // Outer quotes are stripped because a file dragged into a console window usually
            // arrives as a quoted path.
            string isoPath = Console.ReadLine().Trim().Trim('"');

            // ValidateImageFile prints its own reason for rejecting the path, so only the pause is
            // needed here.
            if (!ValidateImageFile(isoPath))
            {
                PauseAndReturn();
                return;
            }

            Console.WriteLine();
            PrintInfo("Mounting  : " + isoPath);
            PrintInfo("To drive  : " + selectedDrive);
            Console.WriteLine();

            DoMount(selectedDrive, isoPath);
            PauseAndReturn();
        }

        /// <summary>
        /// Same flow as MenuMount but for one drive. The menu offers no eject-all choice; that
        /// exists only as a command-line argument.
        /// </summary>
        static void MenuEject()
        {
            Console.Clear();
            ShowBanner();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("──────────────────── EJECT DRIVE ───────────────────");
            Console.ResetColor();
            Console.WriteLine();

            List<string> drives = GetVirtualDrives();
            if (drives.Count == 0)
            {
                PrintError("No virtual drives are configured on this system.");
                PauseAndReturn();
                return;
            }

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("  Available virtual drives:");
            Console.ResetColor();
            for (int i = 0; i < drives.Count; i++)
                Console.WriteLine("    [{0}]  {1}", i + 1, drives[i]);
            Console.WriteLine();

            Console.Write("  Select drive to eject (number or letter): ");
            string driveInput = Console.ReadLine().Trim();
            string selectedDrive = ResolveDrive(driveInput, drives);
            if (selectedDrive == null)
            {
                PrintError(string.Format("\"{0}\" is not a valid virtual drive selection.", driveInput));
                PauseAndReturn();
                return;
            }

            Console.WriteLine();
            PrintInfo("Ejecting drive: " + selectedDrive);
            Console.WriteLine();

            DoEject(selectedDrive);
            PauseAndReturn();
        }

        static void MenuListDrives()
        {
            Console.Clear();
            ShowBanner();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("──────────────────── LIST DRIVES ───────────────────");
            Console.ResetColor();
            Console.WriteLine();

            PrintInfo("Scanning registered virtual drives...");
            Console.WriteLine();

            List<string> drives = GetVirtualDrives();

            if (drives.Count == 0)
            {
                PrintError("No virtual drives are configured on this system.");
                PrintHint("Use option [4] to add virtual drives.");
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("  Registered virtual drives:");
                Console.ResetColor();
                // Plain arrows instead of numbers, unlike CmdList.
                foreach (string d in drives)
                    Console.WriteLine("    ->  " + d);
                Console.WriteLine();
                Console.WriteLine("  Total: " + drives.Count + " drive(s).");
            }

            PauseAndReturn();
        }

        static void MenuSetDriveNumber()
        {
            Console.Clear();
            ShowBanner();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("──────────────── SET VIRTUAL DRIVES ────────────────");
            Console.ResetColor();
            Console.WriteLine();

            // The count is shown to the user and also reused below for the no-change check.
            List<string> current = GetVirtualDrives();
            Console.WriteLine("  Current virtual drives : " + current.Count);
            Console.WriteLine("  Valid range            : 1 - 26");
            Console.WriteLine();

            Console.Write("  Enter desired number of virtual drives: ");
            string input = Console.ReadLine().Trim();

            int num;
            // Same parsing and 1 to 26 range as CmdSet. Surrounding spaces are removed by the Trim
            // above.
            if (!int.TryParse(input, out num) || num < 1 || num > 26)
            {
                PrintError(string.Format("\"{0}\" is not valid. Please enter a number between 1 and 26.", input));
                PauseAndReturn();
                return;
            }
            if (num == current.Count)
            {
                PrintInfo("Virtual drives are already set to " + num + ". No changes needed.");
                PauseAndReturn();
                return;
            }

            Console.WriteLine();
            PrintInfo("Applying new drive count: " + num);
            PrintInfo("A UAC prompt may appear - please accept it to continue.");
            Console.WriteLine();

            DoSetDriveNumber(num);
            PauseAndReturn();
        }

        // -----------------------------------------------------------------
        //  CORE OPERATIONS
        // -----------------------------------------------------------------

        static void DoMount(string driveLetter, string isoPath)
        {
            try
            {
                // Turns E into E: so the engine always receives the colon form. Values from
                // GetVirtualDrives already end with a colon and pass through unchanged.
                if (!driveLetter.EndsWith(":")) driveLetter += ":";

                // Shell execution is off so both streams can be redirected, and no separate
                // console window is created. The image path is wrapped in quotes so a path with
                // spaces stays one argument, for example -mount E: "C:\My Images\a.iso".
                var psi = new ProcessStartInfo
                {
                    FileName               = ENGINE_EXE,
                    Arguments              = "-mount " + driveLetter + " \"" + isoPath + "\"",
                    UseShellExecute        = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError  = true,
                    CreateNoWindow         = true
                };

                var proc = new Process { StartInfo = psi };
                proc.Start();
                // Standard output is read to the end and discarded. Only standard error and the
                // exit code decide the outcome.
                proc.StandardOutput.ReadToEnd();
                string err = proc.StandardError.ReadToEnd();
                proc.WaitForExit();

                // Success needs both exit code 0 and an empty or whitespace-only error stream. Any
                // text on standard error counts as failure even with exit code 0.
                if (proc.ExitCode == 0 && string.IsNullOrWhiteSpace(err))
                    PrintSuccess("Disc image mounted successfully to drive " + driveLetter);
                else
                {
                    PrintError("Failed to mount the disc image to drive " + driveLetter + ".");
                    PrintHint("Make sure the file is valid and the drive is available.");
                    PrintHint("Try running uDiscMounter CLI as Administrator.");
                }
            }
            catch (Exception)
            {
                // Reached when the process cannot be started or anything else in the try block
                // throws. Failures the engine itself reports take the else branch above instead.
                PrintError("uDiscMounter Virtual Drive Engine could not be started.");
                PrintHint("Make sure the engine is installed correctly.");
            }
        }

        static void DoEject(string driveLetter)
        {
            try
            {
                // Same colon normalisation as DoMount, so E and E: both become -eject E:.
                if (!driveLetter.EndsWith(":")) driveLetter += ":";

                var psi = new ProcessStartInfo
                {
                    FileName               = ENGINE_EXE,
                    Arguments              = "-eject " + driveLetter,
                    UseShellExecute        = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError  = true,
                    CreateNoWindow         = true
                };

                var proc = new Process { StartInfo = psi };
                proc.Start();
                proc.StandardOutput.ReadToEnd();
                string err = proc.StandardError.ReadToEnd();
                proc.WaitForExit();

                // Uses the same success rule as DoMount: exit code 0 and nothing but whitespace on
                // standard error.
                if (proc.ExitCode == 0 && string.IsNullOrWhiteSpace(err))
                    PrintSuccess("Drive " + driveLetter + " ejected successfully.");
                else
                {
                    PrintError("Failed to eject drive " + driveLetter + ".");
                    PrintHint("The drive may already be empty, or access was denied.");
                    PrintHint("Try running uDiscMounter CLI as Administrator.");
                }
            }
            catch (Exception)
            {
                PrintError("uDiscMounter Virtual Drive Engine could not be started.");
                PrintHint("Make sure the engine is installed correctly.");
            }
        }

        static void DoSetDriveNumber(int number)
        {
            try
            {
                // Shell execution is required for the runas verb, which requests elevation. Shell
                // execution also rules out redirecting output, so nothing from the engine is read
                // here.
                var psi = new ProcessStartInfo
                {
                    FileName        = ENGINE_EXE,
                    Arguments       = "-number " + number,
                    UseShellExecute = true,
                    Verb            = "runas",
                    WindowStyle     = ProcessWindowStyle.Hidden
                };

                var proc = new Process { StartInfo = psi };
                // Declining the elevation prompt makes Start throw, and the catch reports that as
                // denied or cancelled.
                proc.Start();
                proc.WaitForExit();

                PrintSuccess("Virtual drive count set to " + number + ".");
                PrintHint("Please restart your computer to apply the changes.");
            }
            catch (Exception)
            {
                PrintError("Administrator access was denied or the operation was cancelled.");
                PrintHint("Please accept the UAC prompt when it appears.");
            }
        }

        // -----------------------------------------------------------------
        //  HELPERS
        // -----------------------------------------------------------------

        static List<string> GetVirtualDrives()
        {
            // Never returns null. The catch below swallows every exception, so the list is empty
            // when the engine cannot run or prints no drive line, and callers treat an empty list
            // as no drives configured.
            var drives = new List<string>();

            try
            {
                // Only standard output is redirected here, because parsing needs nothing else.
                var psi = new ProcessStartInfo
                {
                    FileName               = ENGINE_EXE,
                    Arguments              = "-print",
                    UseShellExecute        = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow         = true
                };

                var proc = new Process { StartInfo = psi };
                proc.Start();
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                // Splits on newline and trims each line, which also removes a carriage return left
                // by Windows line endings.
                string[] lines = output.Split('\n');
                foreach (string line in lines)
                {
                    string t = line.Trim();
                    // Only lines containing DriveLetters=[ are used. If several lines match, the
                    // letters from all of them are appended in order.
                    if (t.Contains("DriveLetters=["))
                    {
                        // start is one past the first [ and end is the first ]. The check skips
                        // lines with no closing bracket and also an empty pair, since
                        // DriveLetters=[] gives end equal to start.
                        int start = t.IndexOf('[') + 1;
                        int end   = t.IndexOf(']');
                        if (start > 0 && end > start)
                        {
                            string letters = t.Substring(start, end - start).Trim();
                            string[] parts;
                            // Two layouts are accepted. In comma-separated form, E,F splits into E
                            // and F; in packed form, EF splits into one character per entry. Each
                            // entry is then trimmed, empty ones are dropped and a colon is
                            // appended, so both layouts yield E: and F:.
                            if (letters.IndexOf(',') >= 0)
                                parts = letters.Split(',');
                            else
                            {
                                parts = new string[letters.Length];
                                for (int n = 0; n < letters.Length; n++)
                                    parts[n] = letters.Substring(n, 1);
                            }

                            foreach (string l in parts)
                            {
                                string lt = l.Trim();
                                if (lt != "") drives.Add(lt + ":");
                            }
                        }
                    }
                }
            }
            catch { }

            return drives;
        }

        /// <summary>
        /// Validate that a string is an existing, supported disc image file.
        /// Returns true if valid; prints error and returns false otherwise.
        /// </summary>
        static bool ValidateImageFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                PrintError("No file path was provided.");
                return false;
            }
            // The checks run in the order empty, existence, extension, so a missing file with an
            // unsupported extension is reported as not found.
            if (!File.Exists(path))
            {
                PrintError("File not found: \"" + path + "\"");
                PrintHint("Check that the path is correct and the file exists.");
                PrintHint("Wrap paths that contain spaces in double quotes.");
                return false;
            }
            string ext = Path.GetExtension(path).ToLower();
            if (Array.IndexOf(AllowedExt, ext) == -1)
            {
                PrintError("\"" + Path.GetFileName(path) + "\" is not a supported disc image format.");
                PrintHint("Supported formats include: .iso, .bin, .img, .mdf, .nrg, .daa, and more.");
                PrintHint("Run  uDiscMounterCLI.exe help  to see the full list.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolve user input into one of the registered drive letters.
        /// Accepts full drive letter (E:), bare letter (E), or 1-based index.
        /// Returns null if no match found.
        /// </summary>
        static string ResolveDrive(string input, List<string> drives)
        {
            int idx;
            // Numeric input is tried first, so a digit is always a position and never a letter.
            // Out-of-range numbers such as 0, or 3 when two drives exist, return null instead of
            // falling through to letter matching.
            if (int.TryParse(input, out idx))
            {
                if (idx >= 1 && idx <= drives.Count)
                    return drives[idx - 1];
                return null;
            }

            // Trailing colons are removed and case is folded on both sides, so e, E and e: all
            // match E:. The stored form from the list is returned, so callers always get the colon
            // form.
            string norm = input.TrimEnd(':').ToUpper();
            foreach (string d in drives)
            {
                if (d.TrimEnd(':').ToUpper() == norm)
                    return d;
            }
            return null;
        }

        /// <summary>
        /// Prints one command-reference entry: the syntax at two spaces, then the description,
        /// optional note and optional grey examples at six spaces. A null note or null examples are
        /// left out.
        /// </summary>
        static void WriteCmd(string syntax, string desc, string note, string[] examples)
        {
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("  " + syntax);
            Console.ResetColor();
            Console.WriteLine("      " + desc);
            if (note != null) Console.WriteLine("      " + note);
            if (examples != null)
            {
                Console.ForegroundColor = ConsoleColor.DarkGray;
                foreach (string e in examples)
                    Console.WriteLine("      " + e);
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Printed at the top of every screen. The menu screens clear the console before calling
        /// it, but command mode prints it once at the start.
        /// </summary>
        static void ShowBanner()
        {
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("╔══════════════════════════════════════════════╗");
            Console.WriteLine("║         uDiscMounter CLI  " + APP_VER + "               ║");
            Console.WriteLine("║ Powered by uDiscMounter Virtual Drive Engine ║");
            Console.WriteLine("╚══════════════════════════════════════════════╝");
            Console.ResetColor();
            Console.WriteLine();
        }

        /// <summary>
        /// The tag and its padding take 12 characters here and in PrintError and PrintSuccess; for
        /// example, two spaces plus [ERROR] plus three spaces is 12. PrintHint indents by the same
        /// 12 spaces, so hints line up under the message text.
        /// </summary>
        static void PrintInfo(string msg)
        {
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("  [INFO]    " + msg);
            Console.ResetColor();
        }

        static void PrintHint(string msg)
        {
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine("            " + msg);
            Console.ResetColor();
        }

        static void PrintError(string msg)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("  [ERROR]   " + msg);
            Console.ResetColor();
        }

        static void PrintSuccess(string msg)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("  [OK]      " + msg);
            Console.ResetColor();
        }

        /// <summary>
        /// Used after menu screens so output stays visible until Enter. RunInteractiveMenu then
        /// clears the screen on its next pass.
        /// </summary>
        static void PauseAndReturn()
        {
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("  Press Enter to return to the main menu...");
            Console.ResetColor();
            Console.ReadLine();
        }

        /// <summary>
        /// Ends every command-mode path, errors included, so the console window stays open until
        /// Enter. After it returns, the handler returns and Main ends.
        /// </summary>
        static void PauseAndExit()
        {
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("  Press Enter to exit...");
            Console.ResetColor();
            Console.ReadLine();
        }
    }
}
