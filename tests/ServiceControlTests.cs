/*
 * Drives ServiceControlForm as a user would, clicking its buttons and reading its labels and
 * status bar. ADVAPI32_STUB_DIR sends each test's service records to its own folder, which the
 * test reads back one service at a time. Parallel runs are off for the whole assembly, so tests
 * that set process-wide environment variables and share static state never overlap.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Mivomex.Trip.TripSystem.Install;
using ValroDex.Trip.TripSystem.ServiceControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The Service Control window as Main opens it, on the Service Control Manager stand-in.
	/// </summary>
	public class ServiceControlTests : IDisposable
	{
		private string m_dir = Path.Combine(Path.GetTempPath(), "scm-" + Guid.NewGuid().ToString("N"));
		private ServiceControlForm m_form;

		public ServiceControlTests()
		{
			Environment.SetEnvironmentVariable("ADVAPI32_STUB_DIR", m_dir);
		}

		public void Dispose()
		{
			if (m_form != null) m_form.Dispose();
			Directory.Delete(m_dir, true);
		}

		private void Open()
		{
			// C:\Trip\ is the root the window builds its service paths from, giving
			// C:\Trip\bin\tripd.exe here.
			m_form = new ServiceControlForm(@"C:\Trip\");
			m_form.Show();
		}

		private string Click(string button)
		{
			((Button)m_form.Controls[button]).PerformClick();
			// The status bar message is where each action reports SUCCESS or ERROR.
			return ((StatusStrip)m_form.Controls["statusStrip1"]).Items["lblStatusMessage"].Text;
		}

		private string Text(string control)
		{
			return m_form.Controls[control].Text;
		}

		private string Recorded(string service)
		{
			// Record files are named by the lowercased service name, so COFagent is read as
			// cofagent.
			return File.ReadAllText(Path.Combine(m_dir, service));
		}

		[Fact]
		public void TripdLifecycleCarriesTheCofServices()
		{
			// A cof service is installed first, so that installing tripd has a dependent to
			// configure.
			new Win32Service("COFagent", "/bin/cof", "Cof Agent", "a cof service").Install();
			Open();
			Assert.Equal("The tripd service is not installed", Text("lblTripd"));
			Assert.False(m_form.Controls["btnTripdStartStop"].Enabled);

			Assert.Equal("SUCCESS: Service tripd installed.", Click("btnTripdInstall"));
			Assert.Equal("The tripd service is stopped", Text("lblTripd"));
			Assert.Equal("Uninstall", Text("btnTripdInstall"));
			Assert.Contains(@"path=C:\Trip\bin\tripd.exe", Recorded("tripd"));
			Assert.Contains("description=TRIPsystem service that controls", Recorded("tripd"));
			// Installing tripd made the cof service depend on Tripd.
			Assert.Contains("depends=Tripd", Recorded("cofagent"));

			Assert.Equal("SUCCESS: Service tripd started.", Click("btnTripdStartStop"));
			Assert.Equal("The tripd service is running", Text("lblTripd"));
			Assert.Equal("Stop", Text("btnTripdStartStop"));
			// Starting tripd also started the cof service; state=4 matches SERVICE_RUNNING.
			Assert.Contains("state=4", Recorded("cofagent"));

			Assert.Equal("SUCCESS: Service tripd stopped.", Click("btnTripdStartStop"));
			Assert.Equal("The tripd service is stopped", Text("lblTripd"));

			Assert.Equal("SUCCESS: Service tripd uinstalled.", Click("btnTripdInstall"));
			Assert.Equal("The tripd service is not installed", Text("lblTripd"));
			Assert.False(File.Exists(Path.Combine(m_dir, "tripd")));
			// Uninstalling tripd stopped the cof service as well; state=1 matches SERVICE_STOPPED.
			Assert.Contains("state=1", Recorded("cofagent"));
		}

		[Fact]
		public void ReinstallAfterUninstallKeepsThePath()
		{
			// An existing tripd with another path; the window's reinstall then writes its own
			// path.
			new Win32Service("Tripd", "/bin/tripd", "Trip Daemon", "").Install();
			Open();
			Assert.Equal("SUCCESS: Service tripd uinstalled.", Click("btnTripdInstall"));
			Assert.Equal("SUCCESS: Service tripd installed.", Click("btnTripdInstall"));
			Assert.Contains(@"path=C:\Trip\bin\tripd.exe", Recorded("tripd"));
		}

		[Fact]
		public void TripnetdLifecycle()
		{
			Open();
			Assert.Equal("SUCCESS: Service tripnetd installed.", Click("btnTripnetdInstall"));
			Assert.Contains("display=Tripnet Daemon", Recorded("tripnetd"));
			Assert.Equal("SUCCESS: Service tripnetd started.", Click("btnTripnetdStartStop"));
			Assert.Equal("The tripnetd service is running", Text("lblTripnetd"));
			Assert.Equal("SUCCESS: Service tripnetd stopped.", Click("btnTripnetdStartStop"));
			Assert.Equal("The tripnetd service is stopped", Text("lblTripnetd"));
			Assert.Equal("SUCCESS: Service tripnetd uninstalled.", Click("btnTripnetdInstall"));
			Assert.Equal("The tripnetd service is not installed", Text("lblTripnetd"));
			Assert.False(File.Exists(Path.Combine(m_dir, "tripnetd")));
		}

		[Fact]
		public void FailedCallShowsErrorAndKeepsRows()
		{
			Win32Service tripnetd = new Win32Service("tripnetd", "/bin/tripnetd", "Tripnet Daemon", "");
			tripnetd.Install();
			tripnetd.Start();
			Open();
			Assert.Equal("The tripnetd service is running", Text("lblTripnetd"));

			// Stopped behind the window's back, so its Stop fails.
			tripnetd.Stop();
			// The failed stop is reported in the status bar, and the label and button keep showing
			// the state read before the click.
			Assert.Equal("ERROR: Service not active", Click("btnTripnetdStartStop"));
			Assert.Equal("The tripnetd service is running", Text("lblTripnetd"));
			Assert.Equal("Stop", Text("btnTripnetdStartStop"));
		}
	}
}
