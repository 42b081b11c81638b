/*
 * Tests ArchRun end to end by starting it as a child process with PROCESSOR_ARCHITECTURE set,
 * pointing it at a temporary base folder of shell scripts, and checking its exit code and standard
 * output. Each test builds its own folder with MakeBase, then calls Run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ArchRun.Tests
{
	public class ProgramTests
	{
		// Runs the ArchRun built beside the tests, its standard input closed.
		static (int, string) Run(string architecture, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "ArchRun"), args);
			// The tests pair AMD64 with the x86_64 folder and x86 with i386.
			info.Environment["PROCESSOR_ARCHITECTURE"] = architecture;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			Process process = Process.Start(info);
			process.StandardInput.Close();
			// Output is read to the end before waiting, so a full pipe cannot stall the child.
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return (process.ExitCode, output);
		}

		// A base folder whose x86_64/app and i386/app print their folder and arguments and exit with the code.
		static string MakeBase(int code)
		{
			string basePath = Directory.CreateTempSubdirectory().FullName;
			foreach (string folder in new[] { "x86_64", "i386" })
			{
				string app = Path.Combine(Directory.CreateDirectory(Path.Combine(basePath, folder)).FullName, "app");
				// printf repeats its format per argument, but with no arguments it still prints
				// one "[]", which is why a bare run expects "[]".
				File.WriteAllText(app, "#!/bin/sh\npwd\nprintf '[%s]' \"$@\"\nexit " + code);
				File.SetUnixFileMode(app, UnixFileMode.UserRead | UnixFileMode.UserExecute);
			}
			return basePath;
		}

		[Fact]
		public void LaunchesTheArchitecturesAppWithItsArguments()
		{
			string basePath = MakeBase(0);
			// Space, quote, backslash and empty arguments must each arrive unchanged, and pwd
			// shows the architecture folder.
			Assert.Equal((0, basePath + "/x86_64\n[a b][a\\\"b][c\\][]"), Run("AMD64", basePath, "app", "a b", "a\\\"b", "c\\", ""));
			Assert.Equal((0, basePath + "/i386\n[]"), Run("x86", basePath, "app"));
		}

		[Fact]
		public void FailedRunPrintsAnErrorAndReturnsItsCode()
		{
			var (code, output) = Run("AMD64", MakeBase(3), "app");
			Assert.Equal(3, code);
			Assert.Contains("There was an error running app.", output);
		}

		[Fact]
		public void OneArgumentStartsItDirectlyAndReturnsZero()
		{
			// With one argument the script's exit code 3 is not passed on.
			var (code, output) = Run("AMD64", MakeBase(3) + "/i386/app");
			Assert.Equal(0, code);
			Assert.EndsWith("[]", output);
			// Even a missing executable gives 0.
			Assert.Equal(0, Run("AMD64", "/no/such/app").Item1);
		}

		[Fact]
		public void NoArgumentsPrintsTheUsage()
		{
			Assert.Equal((1, "ArchRun.exe [base_path] executable\n"), Run("AMD64"));
		}
	}
}
