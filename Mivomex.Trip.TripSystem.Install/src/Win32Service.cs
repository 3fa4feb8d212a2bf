/*
 * Installs, removes, starts and stops one named Windows service through the Service Control
 * Manager. It also treats every service whose name begins with cof as a group that can be made to
 * depend on Tripd and started or stopped together. Every per-service operation goes through Call,
 * which opens the manager and the service, runs one API call passed as a delegate, and closes both
 * handles in finally blocks. Start and Stop only send the request; WaitFor then polls State until
 * the service reaches the wanted state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace Mivomex.Trip.TripSystem.Install
{
	/// <summary>
	/// A Windows service, driven through the Service Control Manager. A failing call throws
	/// Win32Exception with the Win32 error code.
	/// </summary>
	public class Win32Service
	{
		private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
		private const uint SERVICE_ALL_ACCESS = 0xF01FF;
		private const uint SERVICE_WIN32_OWN_PROCESS = 0x10;
		private const uint SERVICE_WIN32 = 0x30;
		private const uint SERVICE_STATE_ALL = 0x3;
		private const uint SERVICE_AUTO_START = 0x2;
		private const uint SERVICE_ERROR_NORMAL = 0x1;
		/// <summary>
		/// Passed for each numeric setting that ChangeServiceConfig should leave as it is, as
		/// ConfigureTripdDependents does.
		/// </summary>
		private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
		private const uint SERVICE_CONFIG_DESCRIPTION = 1;
		private const uint SERVICE_CONTROL_STOP = 0x1;
		private const uint SERVICE_STOPPED = 0x1;
		private const uint SERVICE_RUNNING = 0x4;
		private const int ERROR_SERVICE_REQUEST_TIMEOUT = 1053;
		private const int ERROR_MORE_DATA = 234;
		/// <summary>
		/// WaitFor polls four times a second, so this allows 30 × 4 = 120 polls before it times
		/// out.
		/// </summary>
		private const int WAIT_SECONDS = 30;

		[StructLayout(LayoutKind.Sequential)]
		private struct SERVICE_STATUS
		{
			public uint dwServiceType;
			public uint dwCurrentState;
			public uint dwControlsAccepted;
			public uint dwWin32ExitCode;
			public uint dwServiceSpecificExitCode;
			public uint dwCheckPoint;
			public uint dwWaitHint;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct ENUM_SERVICE_STATUS
		{
			public IntPtr lpServiceName;
			public IntPtr lpDisplayName;
			public SERVICE_STATUS ServiceStatus;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct SERVICE_DESCRIPTION
		{
			public string lpDescription;
		}

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint access);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr OpenService(IntPtr scm, string serviceName, uint access);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr CreateService(IntPtr scm, string serviceName, string displayName, uint access,
			uint serviceType, uint startType, uint errorControl, string binaryPathName, string loadOrderGroup,
			IntPtr tagId, string dependencies, string serviceStartName, string password);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType,
			uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies,
			string serviceStartName, string password, string displayName);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool ChangeServiceConfig2(IntPtr service, uint infoLevel, ref SERVICE_DESCRIPTION info);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool EnumServicesStatus(IntPtr scm, uint serviceType, uint serviceState, IntPtr services,
			uint bufSize, out uint bytesNeeded, out uint servicesReturned, ref uint resumeHandle);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool DeleteService(IntPtr service);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool StartService(IntPtr service, uint numArgs, string[] args);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool ControlService(IntPtr service, uint control, ref SERVICE_STATUS status);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool QueryServiceStatus(IntPtr service, ref SERVICE_STATUS status);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CloseServiceHandle(IntPtr handle);

		/// <summary>
		/// Only Install reads the path, display name and description; the other members need the
		/// name alone.
		/// </summary>
		private string m_name;
		private string m_path;
		private string m_displayName;
		private string m_description;

		/// <summary>
		/// A service with what Install needs to create it.
		/// </summary>
		public Win32Service(string name, string path, string displayName, string description)
		{
			m_name = name;
			m_path = path;
			m_displayName = displayName;
			m_description = description;
		}

		/// <summary>
		/// Any OpenService failure, not only a missing service, reads as not installed here,
		/// because the result is tested directly instead of going through Check.
		/// </summary>
		public bool IsInstalled
		{
			get
			{
				IntPtr scm = OpenManager();
				try
				{
					IntPtr service = OpenService(scm, m_name, SERVICE_ALL_ACCESS);
					if (service == IntPtr.Zero)
					{
						return false;
					}
					CloseServiceHandle(service);
					return true;
				}
				finally
				{
					CloseServiceHandle(scm);
				}
			}
		}

		public bool IsRunning
		{
			get
			{
				// Tested first so that State, which throws when the service cannot be opened, is
				// never asked about a missing service.
				if (!IsInstalled)
				{
					return false;
				}
				return State(m_name) == SERVICE_RUNNING;
			}
		}

		public void Install()
		{
			IntPtr scm = OpenManager();
			try
			{
				// The service is created to start automatically in its own process, with the
				// stored path as its binary.
				IntPtr service = CreateService(scm, m_name, m_displayName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
					SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, m_path, null, IntPtr.Zero, null, null, null);
				Check(service != IntPtr.Zero);
				// If setting the description fails, the service stays created; the finally blocks
				// still close both handles before the exception leaves.
				try
				{
					SERVICE_DESCRIPTION description = new SERVICE_DESCRIPTION();
					description.lpDescription = m_description;
					Check(ChangeServiceConfig2(service, SERVICE_CONFIG_DESCRIPTION, ref description));
				}
				finally
				{
					CloseServiceHandle(service);
				}
			}
			finally
			{
				CloseServiceHandle(scm);
			}
		}

		public void Uninstall()
		{
			// Stop waits until the service reports stopped, so DeleteService is always called on a
			// stopped service.
			if (IsRunning)
			{
				Stop();
			}
			Call(m_name, delegate(IntPtr service) { return DeleteService(service); });
		}

		public void Start()
		{
			Start(m_name);
		}

		public void Stop()
		{
			Stop(m_name);
		}

		/// <summary>
		/// Makes each cof service depend on Tripd.
		/// </summary>
		public static void ConfigureTripdDependents()
		{
			foreach (string name in CofServices())
			{
				// Dependencies go in as a double-null-terminated list: the embedded \0 ends the
				// single name Tripd and the marshaller's own terminator ends the list, while every
				// other setting is left unchanged.
				Call(name, delegate(IntPtr service)
				{
					return ChangeServiceConfig(service, SERVICE_NO_CHANGE, SERVICE_NO_CHANGE, SERVICE_NO_CHANGE,
						null, null, IntPtr.Zero, "Tripd\0", null, null, null);
				});
			}
		}

		public static void StartCofServices()
		{
			foreach (string name in CofServices())
			{
				// Checked first because StartService fails on a service that already runs, and
				// Call would then throw.
				if (State(name) != SERVICE_RUNNING)
				{
					Start(name);
				}
			}
		}

		public static void StopCofServices()
		{
			foreach (string name in CofServices())
			{
				// Only running services are stopped, since a stop request to a stopped service
				// fails and would throw.
				if (State(name) == SERVICE_RUNNING)
				{
					Stop(name);
				}
			}
		}

		private static void Start(string name)
		{
			// StartService only requests the start, so WaitFor then polls until the state is
			// running.
			Call(name, delegate(IntPtr service) { return StartService(service, 0, null); });
			WaitFor(name, SERVICE_RUNNING);
		}

		private static void Stop(string name)
		{
			SERVICE_STATUS status = new SERVICE_STATUS();
			Call(name, delegate(IntPtr service) { return ControlService(service, SERVICE_CONTROL_STOP, ref status); });
			WaitFor(name, SERVICE_STOPPED);
		}

		private static void WaitFor(string name, uint state)
		{
			// The state is read before each sleep, so a service already in the target state
			// returns at once. After 120 sleeps of 250 ms, which is 30 seconds, the timeout error
			// is thrown.
			for (int i = 0; State(name) != state; i++)
			{
				if (i == WAIT_SECONDS * 4)
				{
					throw new Win32Exception(ERROR_SERVICE_REQUEST_TIMEOUT);
				}
				Thread.Sleep(250);
			}
		}

		private static uint State(string name)
		{
			SERVICE_STATUS status = new SERVICE_STATUS();
			// Call runs the delegate synchronously, so the captured status is filled before it is
			// read.
			Call(name, delegate(IntPtr service) { return QueryServiceStatus(service, ref status); });
			return status.dwCurrentState;
		}

		/// <summary>
		/// The services whose names begin with "cof", in any case.
		/// </summary>
		private static List<string> CofServices()
		{
			List<string> names = new List<string>();
			IntPtr scm = OpenManager();
			IntPtr buffer = IntPtr.Zero;
			try
			{
				uint needed, returned, resume = 0;
				// The first call passes no buffer. When any service exists it fails with
				// ERROR_MORE_DATA and sets needed to the byte count. A success means the list is
				// empty, which leaves returned at zero, so the loop reads nothing.
				bool done = EnumServicesStatus(scm, SERVICE_WIN32, SERVICE_STATE_ALL, IntPtr.Zero, 0, out needed, out returned, ref resume);
				Check(done || Marshal.GetLastWin32Error() == ERROR_MORE_DATA);
				if (!done)
				{
					buffer = Marshal.AllocHGlobal((int)needed);
					Check(EnumServicesStatus(scm, SERVICE_WIN32, SERVICE_STATE_ALL, buffer, needed, out needed, out returned, ref resume));
				}
				int size = Marshal.SizeOf(typeof(ENUM_SERVICE_STATUS));
				for (int i = 0; i < returned; i++)
				{
					// Entries lie back to back at the start of the buffer, so entry i starts at i
					// times the struct size, e.g. 2 × size for the third. The name strings they
					// point to also live in the buffer, so they are read before the buffer is
					// freed.
					ENUM_SERVICE_STATUS entry = (ENUM_SERVICE_STATUS)Marshal.PtrToStructure(
						new IntPtr(buffer.ToInt64() + i * size), typeof(ENUM_SERVICE_STATUS));
					string name = Marshal.PtrToStringAuto(entry.lpServiceName);
					if (name.StartsWith("cof", StringComparison.OrdinalIgnoreCase))
					{
						names.Add(name);
					}
				}
			}
			finally
			{
				if (buffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(buffer);
				}
				CloseServiceHandle(scm);
			}
			return names;
		}

		private delegate bool ServiceCall(IntPtr service);

		/// <summary>
		/// Opens the named service, makes the call and closes it again.
		/// </summary>
		private static void Call(string name, ServiceCall call)
		{
			// Each call opens and closes its own manager and service handles, so no handle
			// outlives one operation.
			IntPtr scm = OpenManager();
			try
			{
				IntPtr service = OpenService(scm, name, SERVICE_ALL_ACCESS);
				Check(service != IntPtr.Zero);
				try
				{
					Check(call(service));
				}
				finally
				{
					CloseServiceHandle(service);
				}
			}
			finally
			{
				CloseServiceHandle(scm);
			}
		}

		private static IntPtr OpenManager()
		{
			IntPtr scm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
			Check(scm != IntPtr.Zero);
			return scm;
		}

		private static void Check(bool ok)
		{
			if (!ok)
			{
				// Reads the error saved after the last P/Invoke call, which the imports'
				// SetLastError setting makes available; it must run before another such call can
				// overwrite it.
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}
	}
}
