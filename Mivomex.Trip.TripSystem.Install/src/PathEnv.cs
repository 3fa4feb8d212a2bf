using System;
using Microsoft.Win32;
using System.Collections.Generic;

namespace Mivomex.Trip.TripSystem.Install
{
	/// <summary>
	/// Helper class for working with the PATH envirionment variable
	/// </summary>
	internal class PathEnv
	{
		/// <summary>
		/// One cached instance per scope, so edits made through SystemPath or UserPath are shared
		/// until Save or Rollback.
		/// </summary>
		private static PathEnv m_sysPath;
		private static PathEnv m_userPath;
		bool m_modified = false;

		RegistryKey m_envkey;
		string m_strPath;
		List<string> m_pathList;

		/// <summary>
		/// The key is opened writable so Save can write back to it. The machine scope needs rights
		/// to write under HKLM.
		/// </summary>
		private PathEnv(bool sysPath) 
		{
			if (sysPath) 
			{
				m_envkey = Registry.LocalMachine.OpenSubKey(
					@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment",
					true);
			} 
			else 
			{
				m_envkey = Registry.CurrentUser.OpenSubKey("Environment", true);
			}


			// Reading with DoNotExpandEnvironmentNames keeps %VAR% references as stored, and Save
			// writes them back as an expandable string.
			m_strPath = (string)m_envkey.GetValue("Path", "", 
				RegistryValueOptions.DoNotExpandEnvironmentNames);

			// An empty value or a trailing ';' yields an empty element, which later joins keep.
			m_pathList = new List<string>(m_strPath.Split(';'));
		}


		/// <summary>
		/// The system PATH variable
		/// </summary>
		public static PathEnv SystemPath 
		{
			get 
			{
				if (m_sysPath == null) 
				{
					m_sysPath = new PathEnv(true);
				}
				return m_sysPath;
			}
		}


		/// <summary>
		/// The users PATH variable
		/// </summary>
		public static PathEnv UserPath 
		{
			get 
			{
				if (m_userPath == null) 
				{
					m_userPath = new PathEnv(false);
				}
				return m_userPath;
			}
		}


		/// <summary>
		/// The PATH variable as a string
		/// </summary>
		public string PATH 
		{
			get { return m_strPath; }
			// The setter also splits the new value into the list and marks it modified, so Save
			// writes it and the next Add, Insert or Remove builds on it.
			set 
			{
				m_strPath = value;
				m_pathList = new List<string>(m_strPath.Split(';'));
				m_modified = true;
			}
		}


		/// <summary>
		/// Add a path element to the PATH variable
		/// </summary>
		public void Add(string pathElement) 
		{
			// The duplicate check ignores case but is otherwise exact, so "C:\Foo" matches
			// "c:\foo" but not "C:\Foo\".
			foreach (string path in m_pathList) 
			{
				// Don't allow duplicate paths (hassle with false negative scenarios)
				if (path != null && 
					path.Equals(pathElement, StringComparison.CurrentCultureIgnoreCase)) 
				{
					// Ignore 
					return;
				}
			}

			m_pathList.Add(pathElement);
			m_strPath = String.Join(";", m_pathList.ToArray());
			m_modified = true;
		}

		/// <summary>
		/// Insert a path element to the start of the PATH variable
		/// </summary>
		public void Insert(string pathElement) 
		{
			foreach (string path in m_pathList) 
			{
				// Don't allow duplicate paths (hassle with false negative scenarios)
				if (path != null && 
					path.Equals(pathElement, StringComparison.CurrentCultureIgnoreCase)) 
				{
					// Ignore 
					return;
				}
			}

			// Placed first, so this directory is searched before all others.
			m_pathList.Insert(0, pathElement);
			m_strPath = String.Join(";", m_pathList.ToArray());
			m_modified = true;
		}


		/// <summary>
		/// Remove a path element from the PATH variable
		/// </summary>
		public bool Remove(string pathElement) 
		{
			bool removedAMatch = false;
			// Walks backwards so RemoveAt doesn't shift unvisited items. Every matching element is
			// removed.
			for (int i = m_pathList.Count - 1; i >= 0; --i) 
			{
				string path = m_pathList[i];
				if (path.Equals(pathElement, StringComparison.CurrentCultureIgnoreCase)) 
				{
					m_pathList.RemoveAt(i);
					removedAMatch = true;
				}
			}
			if (removedAMatch) 
			{
				m_strPath = String.Join(";", m_pathList.ToArray());
			}
			// The flag is only ever set here, so changes still pending from earlier stay pending.
			if (removedAMatch) m_modified = removedAMatch;
			return removedAMatch;
		}


		/// <summary>
		/// Find the specified filename in the path, and return the directory it was found in, or 
		/// null if it was not found.
		/// </summary>
		/// <param name="filename">Name of the file to search for</param>
		/// <returns>Path where the file was found</returns>
		public string FindInPath(string filename)
		{

			foreach (string dir in this.m_pathList)
			{
				// Directories are tested as stored, so entries holding %VAR% references are
				// checked literally.
				if (System.IO.File.Exists(dir + @"\" + filename))
				{
					return dir;
				}
			}

			return null;
		}


		/// <summary>
		/// Call to explicitly save the changes. 
		/// </summary>
		public bool Save()
		{
			// Writes only when something changed. The flag is cleared before notifying.
			if (m_modified) 
			{
				m_envkey.SetValue("Path", m_strPath, RegistryValueKind.ExpandString);
				m_modified = false;
				Win32Notifications.EnvironmentChanged();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Call to explicitly save the changes without throwing any exceptions. 
		/// </summary>
		public bool SaveNoFail()
		{
			// If SetValue throws, the flag stays set and false is returned, so a later Save tries
			// again.
			try {
				if (m_modified) 
				{
					m_envkey.SetValue("Path", m_strPath, RegistryValueKind.ExpandString);
					m_modified = false;
					Win32Notifications.EnvironmentChanged();
					return true;
				}
			} catch (Exception) 
			{
				// Ignore errors, worst case is that we don't remove a 
				// path element
			}
			return false;
		}


		public void Rollback()
		{
			// Reloads from the registry and drops all unsaved edits.
			m_strPath = (string)m_envkey.GetValue("Path", "", 
				RegistryValueOptions.DoNotExpandEnvironmentNames);

			m_pathList = new List<string>(m_strPath.Split(';'));
			m_modified = false;
		}


		/// <summary>
		/// Delete a path element if it contains the specified files. This is usful
		/// for removing up possible conflicting installations before installing
		/// a new version.
		/// </summary>
		public void DeleteFromPath(string[] filenames, bool allmustexist) 
		{	
			bool changed = false;
			for (int i = m_pathList.Count - 1; i >= 0; --i) 
			{
				string path = m_pathList[i];
				// A case-insensitive substring test. For example, "C:\Program Files\WindowsApps"
				// is also skipped.
				if (path.ToLower().Contains("system32") ||
					path.ToLower().Contains("windows")) 
					continue;


				bool exists = false;
				if (allmustexist) 
				{
					// filenames must not be empty here, because the first name is read before the
					// length is checked.
					int fi = 0;
					do {
						exists = System.IO.File.Exists(path + @"\" + filenames[fi]);
						fi++;
					} while (fi < filenames.Length && exists);
				} 
				else 
				{
					exists = false;
					int fi = 0;
					// Any one file is enough. An empty array removes nothing.
					while (!exists && fi < filenames.Length) 
					{
						exists = System.IO.File.Exists(path + @"\" + filenames[fi]);
						fi++;
					}
				}

				if (exists) 
				{
					m_pathList.RemoveAt(i);
					changed = true;
				}
			}

			if (changed) 
			{
				m_strPath = String.Join(";", m_pathList.ToArray());
				m_modified = true;
			}
		}
	}
}
