// Stand-in for an OPC DA server executable (and, built as HDanSrv, an OPC HDA one): the real
// servers are Windows COM servers. It does what RegSrvr asks of a server: /RegServer writes its
// registration to the registry, /UnregServer deletes it.
using System;
using System.IO;
using Microsoft.Win32;

namespace DanSrv {
	class Program {
		static int Main(string[] args) {
			string path = typeof(Program).Assembly.Location;
			string key = @"Software\Classes\" + Path.GetFileNameWithoutExtension(path);
			if ((args.Length == 1) && (args[0] == "/RegServer")) {
				Registry.CurrentUser.CreateSubKey(key).SetValue("", path);
				Console.WriteLine("Registered " + path);
				return 0;
			}
			if ((args.Length == 1) && (args[0] == "/UnregServer")) {
				Registry.CurrentUser.DeleteSubKeyTree(key, false);
				Console.WriteLine("Unregistered " + path);
				return 0;
			}
			Console.WriteLine("Usage: /RegServer or /UnregServer");
			return 1;
		}
	}
}
