using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RegServer.Tests {
	public class ProgramTests {
		static string Built(string project, string file) {
			return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../..", project, "bin/Debug/net48", file));
		}

		// a new folder that holds the tool, its launcher and the given files
		static string Folder(params string[] files) {
			string dir = Directory.CreateTempSubdirectory().FullName;
			foreach (string file in files)
				File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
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
			start.Environment["HOME"] = dir;
			using (Process proc = Process.Start(start)) {
				proc.StandardInput.Write(input);
				proc.StandardInput.Close();
				string output = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
				return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
			}
		}

		[Fact]
		public void NoServerFound() {
			string dir = Folder();
			File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
			string found = "No OPC server EXE found in the directory \"" + dir + "\"";
			Assert.Equal(new[] { found, "Click ENTER to exit" }, Run(dir, "\n"));
			Assert.Equal(new[] { found }, Run(dir, "", "Missing.exe"));
		}
	}
}
