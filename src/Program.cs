using System;
using System.Security.Permissions;
using System.Diagnostics;
using System.Collections;
using System.IO;

namespace RegServer {
	[RegistryPermissionAttribute(SecurityAction.Demand,Unrestricted=true)]
	class Program {
		static void Main(string[] args) {
			// get path of RegSrvr executable
			Process proc = Process.GetCurrentProcess();
			// MainModule gives the tool's own executable, so servers are searched for beside it,
			// not in the current directory.
			FileInfo fi = new FileInfo(proc.MainModule.FileName);  // this gives the whole path of the current executable
			string dir = fi.DirectoryName;  // this is the directory path from the path

			// get path of OPC DA server executable
			ArrayList servers = new ArrayList();
			string[] files = Directory.GetFiles(dir);
			foreach (string file in files) {
				FileInfo f = new FileInfo(file);
				// With a command line parameter, the product-name filter is skipped and the file
				// is matched by name alone, ignoring case.
				if (args.Length == 0) { // when we don't have a command	line parameter with the server name, we try to find our server executable files
					FileVersionInfo ver = FileVersionInfo.GetVersionInfo(file);
					string pname = ver.ProductName;  // to find the server executable, we have added for each EXE the product name to the version information
					// The extension check keeps only executables; a null product name is excluded,
					// so files without version information are skipped.
					if ((f.Extension.ToLower() == ".exe") && (pname != null) && ((pname.ToLower().StartsWith("dansrv")) || (pname.ToLower().StartsWith("hdansrv")))) { // we are looking our server executable and not other version of this registration tool
						servers.Add(file);
					}
				} else if (args[0].Equals(f.Name, StringComparison.OrdinalIgnoreCase)) // when we have a command line parameter, we only want the server with this name
					servers.Add(file);
			}

			if (servers.Count == 0) {
				Console.WriteLine("No OPC server EXE found in the directory \"" + dir + "\"");
				// Without a parameter the tool is taken to be interactive, so it waits before the
				// console closes; with one it returns at once.
				if (args.Length == 0) { // when we don't have a command line parameter, we write a message that we must wait
					Console.WriteLine("Click ENTER to exit");
					Console.ReadLine();
				}
				return;
			}

			string serverpath = (string)servers[0];

			if (servers.Count == 1)
				Console.WriteLine("Server \"" + serverpath + "\"");
			else if (servers.Count > 1) {
				Console.WriteLine("Servers in " + dir + ":");
				for (int ii = 0; ii < servers.Count; ii++) {
					FileInfo f = new FileInfo((string)servers[ii]);
					Console.WriteLine((ii + 1).ToString() + "  " + f.Name);
				}

				int indChoice = 0;
				// Input that does not parse leaves indChoice unchanged, so the prompt repeats
				// until a number in range is entered; the end of input ends the tool.
				while ((indChoice < 1) || (indChoice > servers.Count)) {
					Console.WriteLine("Enter the number of the server to register.");
					string sChoice = Console.ReadLine();
					if (sChoice == null)
						return;
					try {
						indChoice = int.Parse(sChoice);
					} catch {
						;
					}
				}

				// The loop only exits with indChoice in 1..servers.Count, so the 1-based choice
				// maps to a valid index; e.g. entering 2 of 3 servers selects servers[1].
				serverpath = (string)servers[indChoice - 1];
				Console.WriteLine("");
			}

			// preparing parameter of process
			ProcessStartInfo pStart = new ProcessStartInfo(serverpath, "/UnregServer");
			pStart.WorkingDirectory = dir;

			// do unregister
			Console.WriteLine("Unregister the Server first.");
			Process pReg = Process.Start(pStart);   // start the server exe with the confirmation of completion
			pReg.WaitForExit(10000); // wait during 10 s that the exe complete
			// After a 10 s timeout the server is left running and registration still goes ahead.
			if (pReg.HasExited) {
				if (pReg.ExitCode != 0) {
					Console.WriteLine("Server execution for unregistration failed with error 0x" + pReg.ExitCode.ToString("X"));
					if (args.Length == 0) { // when we don't have a command line parameter, we write a message that we must wait
						Console.WriteLine("Click ENTER to continue");
						Console.ReadLine();
					}
				}
			} else {
				Console.WriteLine("Server still executing for server unregistration");
				if (args.Length == 0) { // when we don't have a command line parameter, we write a message that we must wait
					Console.WriteLine("Click ENTER to continue");
					Console.ReadLine();
				}
			}

			// do register
			Console.WriteLine("Register the Server.");
			pStart.Arguments = "/RegServer";
			// The same start info is reused, so only the argument changes and the working
			// directory stays the tool's own folder.
			pReg = Process.Start(pStart);
			pReg.WaitForExit(10000); // wait during 10 s that the exe complete
			if (pReg.HasExited) {
				if (pReg.ExitCode != 0) {
					Console.WriteLine("Server execution for registration failed with error 0x" + pReg.ExitCode.ToString("X"));
					if (args.Length == 0) { // when we don't have a command line parameter, we write a message that we must wait
						Console.WriteLine("Click ENTER to continue");
						Console.ReadLine();
					}
				}
			} else {
				Console.WriteLine("Server still executing for server registration");
				if (args.Length == 0) { // when we don't have a command line parameter, we write a message that we must wait
					Console.WriteLine("Click ENTER to continue");
					Console.ReadLine();
				}
			}
		}
	}
}
