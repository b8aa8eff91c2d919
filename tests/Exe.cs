using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using pos2camt54;
using Xunit;

// testy menia registre a spustaju pos2xml.exe: nie paralelne
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pos2xml.Tests
{
	// spustanie pos2xml.exe tak, ako ho spusta pouzivatel
	static class Exe
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

		// novy pracovny adresar s kopiami testovacich suborov a prazdnym out/
		public static string Folder(params string[] data)
		{
			// Each test gets a unique folder, so runs never share out/ or the log.
			string dir = Path.Combine(Path.GetTempPath(), "pos2xml-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "out"));
			foreach (string d in data) File.Copy(Path.Combine(Bin, "data", d), Path.Combine(dir, d));
			return dir;
		}

		// HOME je pracovny adresar, alebo HOME testov, ked ma exe citat nastavenia z registra testov
		public static Process Start(string dir, bool testSettings, params string[] args)
		{
			// Each argument is quoted, so an argument with spaces stays one argument.
			ProcessStartInfo psi = new ProcessStartInfo("mono",
				string.Join(" ", new[] { Path.Combine(Bin, "pos2xml.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
			{
				WorkingDirectory = dir,
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			// With a fresh HOME, the exe does not see settings saved by Settings.
			if (!testSettings) psi.EnvironmentVariables["HOME"] = dir;
			return Process.Start(psi);
		}

		public static int Run(string dir, bool testSettings, out string output, params string[] args)
		{
			using (Process p = Start(dir, testSettings, args))
			{
				// Standard output is read to the end before waiting; otherwise a full pipe could
				// block the child.
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		public static int Run(string dir, params string[] args)
		{
			return Run(dir, false, out _, args);
		}

		public static string Read(string dir, string name)
		{
			return File.ReadAllText(Path.Combine(dir, name));
		}
	}

	// nastavenia v registri (HOME testov) po dobu testu, potom zmazane
	sealed class Settings : IDisposable
	{
		public Settings(Action<ProgramSettings> set)
		{
			ProgramSettings s = new ProgramSettings();
			set(s);
			s.Save();
		}

		public void Dispose()
		{
			// false: no exception when the key is already gone.
			Registry.CurrentUser.DeleteSubKeyTree(ProgramSettings.REGISTRY_PATH, false);
		}
	}
}
