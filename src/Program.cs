/*
 * Runs an executable from the "x86_64" or "i386" subfolder of a base directory, chosen by the
 * process architecture, passing any remaining arguments on quoted, then waits for it and returns
 * its exit code. With a single argument, it starts that target through the shell and returns 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace ArchRun
{
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("ArchRun.exe [base_path] executable");
				return 1;
			}

			if (args.Length < 2)
			{
				try
				{
					Process.Start(args[0]);
				}
				catch (Exception) {}
				return 0;
			}

			string baseAppDirectory = args[0];
			string executableName = args[1];
			string commandLineArgs = string.Empty;

			for (int index = 2; index < args.Length; index++)
			{
				// Doubles the backslashes before each quote and escapes the quote, so a\"b becomes
				// a\\\"b and the child parses it back intact.
				string escapedArg = Regex.Replace(args[index], @"(\\*)""", @"$1$1\""");
				// Doubles trailing backslashes so they can't escape the closing quote added next.
				escapedArg = Regex.Replace(escapedArg, @"(\\+)$", @"$1$1");
				commandLineArgs += "\"" + escapedArg + "\" ";
			}

			// A value containing "64", such as AMD64, selects x86_64.
			var is64bit = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64");
			var architectureFolder = is64bit ? "x86_64" : "i386";
			var appFolder = Path.Combine(baseAppDirectory, architectureFolder);

			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(appFolder, executableName), commandLineArgs);
			info.UseShellExecute = false;
			info.WorkingDirectory = appFolder;

			Process process = Process.Start(info);
			process.WaitForExit();

			// A failed run waits for a line of input, so the console stays open.
			if (process.ExitCode != 0)
			{
				Console.WriteLine("There was an error running " + executableName + ". Please send this log to the developer.");
				Console.WriteLine("Press Any Key to Exit.");
				Console.ReadLine();
			}

			return process.ExitCode;
		}
	}
}
