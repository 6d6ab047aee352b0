/*
 * Tests the RegSrvr tool end to end. Each test copies the built DanSrv or HDanSrv server, or a
 * shell script, together with the tool into a new temporary folder. It then runs the tool there
 * with piped input and compares the printed lines. The servers print Registered or Unregistered
 * followed by their full path, so the expected lines show which executable ran.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace RegServer.Tests {
	public class ProgramTests {
		static readonly string DanSrv = Built("stubs/DanSrv", "DanSrv.exe");
		static readonly string HDanSrv = Built("stubs/HDanSrv", "HDanSrv.exe");

		static string Built(string project, string file) {
			// Paths climb five levels from the test output folder, so each project must already be
			// built in Debug for net48.
			return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../..", project, "bin/Debug/net48", file));
		}

		// a new folder that holds the tool, its launcher and the given files
		static string Folder(params string[] files) {
			string dir = Directory.CreateTempSubdirectory().FullName;
			foreach (string file in files)
				File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
			// Run starts the file RegSrvr and passes RegSrvr.exe as its first argument.
			File.Copy(Built("src", "RegSrvr"), Path.Combine(dir, "RegSrvr"));
			File.Copy(Built("src", "RegSrvr.exe"), Path.Combine(dir, "RegSrvr.exe"));
			return dir;
		}

		// starts the tool in its folder as the README does and gives back the lines it printed
		static string[] Run(string dir, string input, params string[] args) {
			ProcessStartInfo start = new ProcessStartInfo(Path.Combine(dir, "RegSrvr")) { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
			start.ArgumentList.Add("RegSrvr.exe");
			foreach (string arg in args)
				start.ArgumentList.Add(arg);
			// HOME points at the temporary folder, so anything the tool writes under its home
			// directory stays inside that folder.
			start.Environment["HOME"] = dir;
			using (Process proc = Process.Start(start)) {
				proc.StandardInput.Write(input);
				// Closing input gives the tool end of file once the given lines are used up; with
				// "" it meets end of file at once.
				proc.StandardInput.Close();
				// A tool still waiting after 30 seconds is killed, so a run that keeps prompting
				// fails on its output instead of hanging.
				if (!proc.WaitForExit(30000))
					proc.Kill();
				string output = proc.StandardOutput.ReadToEnd();
				return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
			}
		}

		[Fact]
		public void NoServerFound() {
			string dir = Folder();
			File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
			string found = "No OPC server EXE found in the directory \"" + dir + "\"";
			Assert.Equal(new[] { found, "Click ENTER to exit" }, Run(dir, "\n"));
			// Naming an absent server leads to no exit prompt, unlike a run without arguments.
			Assert.Equal(new[] { found }, Run(dir, "", "Missing.exe"));
		}

		[Fact]
		public void OneServerIsRegistered() {
			string dir = Folder(DanSrv);
			string server = Path.Combine(dir, "DanSrv.exe");
			// A lone server is chosen without prompting, unregistered, then registered.
			Assert.Equal(new[] { "Server \"" + server + "\"", "Unregister the Server first.", "Unregistered " + server, "Register the Server.", "Registered " + server }, Run(dir, ""));
		}

		[Fact]
		public void ChoiceIsAskedAgainUntilInRange() {
			string dir = Folder(DanSrv, HDanSrv);
			// "two" and "0" are both rejected and prompted again, and "2" selects the second
			// listed server.
			string[] output = Run(dir, "two\n0\n2\n");
			Assert.Equal("Servers in " + dir + ":", output[0]);
			// Substring(3) drops the number and two spaces, so "1  DanSrv.exe" gives "DanSrv.exe".
			string first = output[1].Substring(3), second = output[2].Substring(3);
			Assert.Equal(new[] { "1  " + first, "2  " + second }, output[1..3]);
			Assert.Equal(new[] { "DanSrv.exe", "HDanSrv.exe" }, new[] { first, second }.OrderBy(name => name));
			Assert.Equal(Enumerable.Repeat("Enter the number of the server to register.", 3), output[3..6]);
			string server = Path.Combine(dir, second);
			Assert.Equal(new[] { "Unregister the Server first.", "Unregistered " + server, "Register the Server.", "Registered " + server }, output[6..]);
			// A rejected 0 followed by end of input gives two prompts and nothing after them.
			Assert.Equal(Enumerable.Repeat("Enter the number of the server to register.", 2), Run(dir, "0\n")[3..]);
		}

		[Fact]
		public void ServerNamedOnCommandLineIgnoringCase() {
			string dir = Folder(DanSrv, HDanSrv);
			string[] output = Run(dir, "", "hdansrv.EXE");
			Assert.Contains("Registered " + Path.Combine(dir, "HDanSrv.exe"), output);
			Assert.DoesNotContain("Registered " + Path.Combine(dir, "DanSrv.exe"), output);
		}

		[Fact]
		public void FailingServerIsReportedAndRegistrationGoesOn() {
			string dir = Folder();
			string server = Path.Combine(dir, "Fail.exe");
			// The script exits with 26, which the expected lines show as 0x1A, and registration is
			// still attempted after unregistration fails.
			File.WriteAllText(server, "#!/bin/sh\nexit 26\n");
			File.SetUnixFileMode(server, UnixFileMode.UserRead | UnixFileMode.UserExecute);
			Assert.Equal(new[] { "Server \"" + server + "\"", "Unregister the Server first.", "Server execution for unregistration failed with error 0x1A", "Register the Server.", "Server execution for registration failed with error 0x1A" }, Run(dir, "", "Fail.exe"));
		}
	}
}
