/*
 * Tests the user PATH editor against the Path value under HKCU\Environment, which each test
 * resets. Rollback then reloads the editor from that value, so edits left on the shared object by
 * an earlier test are dropped.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Mivomex.Trip.TripSystem.Install;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The user PATH on Mono's registry, with the message broadcast stand-in recording to a file.
	/// </summary>
	public class PathEnvTests : IDisposable
	{
		private string m_dir = Path.Combine(Path.GetTempPath(), "path-" + Guid.NewGuid().ToString("N"));
		private string m_log;
		private RegistryKey m_key;
		private PathEnv m_path;

		public PathEnvTests()
		{
			Directory.CreateDirectory(m_dir);
			m_log = Path.Combine(m_dir, "broadcasts.log");
			Environment.SetEnvironmentVariable("USER32_STUB_LOG", m_log);
			// Windows always has this key: here it is test data.
			m_key = Registry.CurrentUser.CreateSubKey("Environment");
			// Stored as an expandable string, so %SystemRoot% stays unexpanded in the stored
			// value.
			m_key.SetValue("Path", @"%SystemRoot%\bin;C:\Tools", RegistryValueKind.ExpandString);
			m_path = PathEnv.UserPath;
			m_path.Rollback();
		}

		public void Dispose()
		{
			Directory.Delete(m_dir, true);
		}

		private string Folder(string name, params string[] files)
		{
			string folder = Path.Combine(m_dir, name);
			Directory.CreateDirectory(folder);
			foreach (string file in files) File.WriteAllText(Path.Combine(folder, file), "");
			return folder;
		}

		[Fact]
		public void AddAndInsertIgnoreDuplicates()
		{
			m_path.Add(@"c:\tools");
			// Entries match ignoring case, so both calls find C:\Tools and change nothing; Add
			// appends and Insert puts the entry first.
			m_path.Insert(@"C:\TOOLS");
			Assert.Equal(@"%SystemRoot%\bin;C:\Tools", m_path.PATH);
			m_path.Add(@"D:\App");
			m_path.Insert(@"D:\First");
			m_path.Add(@"d:\app");
			Assert.Equal(@"D:\First;%SystemRoot%\bin;C:\Tools;D:\App", m_path.PATH);
		}

		[Fact]
		public void RemoveTakesEveryMatch()
		{
			m_key.SetValue("Path", @"C:\A;C:\B;c:\a", RegistryValueKind.ExpandString);
			m_path.Rollback();
			// Every case-insensitive match goes, so C:\A and c:\a are both removed, and the result
			// says whether anything was removed.
			Assert.True(m_path.Remove(@"C:\A"));
			Assert.False(m_path.Remove(@"C:\Missing"));
			Assert.Equal(@"C:\B", m_path.PATH);
		}

		[Fact]
		public void FindAndDeleteFromPath()
		{
			string both = Folder("both", "a.dll", "b.dll");
			string one = Folder("one", "a.dll");
			string windows = Folder("Windows", "a.dll", "b.dll");
			m_key.SetValue("Path", String.Join(";", one, both, windows), RegistryValueKind.ExpandString);
			m_path.Rollback();
			// The first folder in path order that holds the file wins; one lacks b.dll, so both is
			// found.
			Assert.Equal(both, m_path.FindInPath("b.dll"));
			Assert.Null(m_path.FindInPath("c.dll"));

			// With true, a folder is dropped only if it holds every file, so one (a.dll only)
			// stays; with false, any one file is enough, so one is removed below. The folder named
			// Windows stays in both cases even though it holds the files.
			m_path.DeleteFromPath(new string[] { "a.dll", "b.dll" }, true);
			Assert.Equal(String.Join(";", one, windows), m_path.PATH);
			m_path.DeleteFromPath(new string[] { "c.dll", "a.dll" }, false);
			Assert.Equal(windows, m_path.PATH);
		}

		[Fact]
		public void SaveWritesExpandableStringAndBroadcastsOnce()
		{
			// Nothing has changed yet, so Save writes nothing, returns false and broadcasts
			// nothing.
			Assert.False(m_path.Save());
			Assert.False(File.Exists(m_log));

			m_path.Add(@"%TRIP%\bin");
			Assert.True(m_path.Save());
			// Once saved, there is nothing left to save.
			Assert.False(m_path.SaveNoFail());
			Assert.Equal(@"%SystemRoot%\bin;C:\Tools;%TRIP%\bin",
				m_key.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames));
			Assert.Equal(RegistryValueKind.ExpandString, m_key.GetValueKind("Path"));
			Assert.Equal(new string[] { "0x001A Environment" }, File.ReadAllLines(m_log));
		}

		[Fact]
		public void AssignedPathIsSavedAndBuiltOn()
		{
			m_path.PATH = @"C:\New";
			m_path.Add(@"D:\More");
			Assert.True(m_path.Save());
			Assert.Equal(@"C:\New;D:\More", m_key.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames));
		}

		[Fact]
		public void RollbackDropsUnsavedEdits()
		{
			m_path.Add(@"D:\Unsaved");
			// Rollback reloads the stored value, so afterwards nothing counts as changed.
			m_path.Rollback();
			Assert.Equal(@"%SystemRoot%\bin;C:\Tools", m_path.PATH);
			Assert.False(m_path.Save());
		}
	}
}
