/*
 * Tests ServicesFile and TopMessageBox. Each test points the windir environment variable at a
 * fresh temporary folder, so the services file under System32\drivers\etc there is the one that
 * gets edited, and Dispose removes the folder.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mivomex.Trip.TripSystem.Install;
using Xunit;

namespace Tests
{
	public class InstallTests : IDisposable
	{
		private string m_windir = Path.Combine(Path.GetTempPath(), "windir-" + Guid.NewGuid().ToString("N"));

		public InstallTests()
		{
			Environment.SetEnvironmentVariable("windir", m_windir);
		}

		public void Dispose()
		{
			if (Directory.Exists(m_windir)) Directory.Delete(m_windir, true);
		}

		[Fact]
		public void ServicesFileAddsThePortOnce()
		{
			string etc = Path.Combine(m_windir, "System32", "drivers", "etc");
			Directory.CreateDirectory(etc);
			string services = Path.Combine(etc, "services");
			File.WriteAllLines(services, new string[] { "echo          7/tcp" });

			ServicesFile.Add("pctdbs", 5500, "tcp", "TRIPsystem");
			string[] added = File.ReadAllLines(services);
			Assert.Equal(new string[] { "echo          7/tcp",
				"pctdbs          5500/tcp                           #TRIPsystem" }, added);
			// The file as it was before the change is kept beside it as services.old.
			Assert.Equal(new string[] { "echo          7/tcp" }, File.ReadAllLines(services + ".old"));

			ServicesFile.Add("pctdbs", 5600, "udp", "again");
			// A name already listed is not added again, even with another port and protocol.
			Assert.Equal(added, File.ReadAllLines(services));
		}

		[Fact]
		public void ServicesFileMissingThrows()
		{
			// No services file exists under the fresh windir in this test.
			Assert.Throws<InstallException>(() => ServicesFile.Add("pctdbs", 5500, "tcp", "TRIPsystem"));
		}

		[Fact]
		public void TopMessageBoxReturnsTheAnswer()
		{
			DialogResult result = DialogResult.None;
			ErrorLogTests.WhileShown(
				() => result = TopMessageBox.Show("Replace?", "Setup", MessageBoxButtons.YesNo,
					MessageBoxIcon.Question, MessageBoxDefaultButton.Button1),
				form =>
				{
					Button no = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Contains("No"));
					// The handler must close the box for Show to return; clicking No does so and
					// sets the answer.
					if (no != null) no.PerformClick();
				});
			Assert.Equal(DialogResult.No, result);
		}
	}
}
