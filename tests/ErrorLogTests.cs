/*
 * Tests the static ErrorLog through its windows, its details text and its file output; the
 * constructor clears the log so each test starts empty. Log windows are modal, so WhileShown runs
 * the Show call while a WinForms timer, ticking inside that modal loop on the same thread, finds
 * each newly visible form. It passes each such form once to a handler that reads and closes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mivomex.Trip.TripSystem.Install;
using Xunit;

namespace Tests
{
	public class ErrorLogTests
	{
		public ErrorLogTests()
		{
			ErrorLog.Clear();
		}

		/// <summary>
		/// Runs show while a timer hands each dialog that opens to handle, which must close it.
		/// </summary>
		internal static void WhileShown(Action show, Action<Form> handle)
		{
			// Remembers handled forms, so a form still open on the next tick is not handed over
			// twice.
			HashSet<Form> seen = new HashSet<Form>();
			using (Timer timer = new Timer())
			{
				timer.Interval = 100;
				timer.Tick += delegate
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
					{
						// Handled outside the tick, so that a dialog the handler opens gets ticks too.
						if (form.Visible && seen.Add(form)) form.BeginInvoke(handle, form);
					}
				};
				timer.Start();
				show();
			}
		}

		private static IEnumerable<string> Rows(ListView list)
		{
			// Formats a row as its text and first subitem, e.g. WARNING: Old version.
			return list.Items.Cast<ListViewItem>().Select(item => item.Text + ": " + item.SubItems[1].Text);
		}

		[Fact]
		public void ShowListsRowsAndOpensDetails()
		{
			ErrorLog.AddFatal("Disk full", null);
			ErrorLog.AddError("Copy failed", new IOException("access denied"));
			ErrorLog.AddWarning("Old version\nleft in place");
			ErrorLog.AddInfo("Done");
			string title = null, details = null;
			bool openedWithoutException = true;
			List<string> rows = null;
			WhileShown(() => ErrorLog.Show(false), form =>
			{
				if (form is ErrorDetailsDialog)
				{
					// The details dialog opens nested inside the double-click below; reading its
					// text and closing it here is what lets that double-click return.
					details = form.Controls.Cast<Control>().OfType<RichTextBox>().Single().Text;
					form.Close();
					return;
				}
				ListView list = (ListView)form.Controls.Find("logList", true)[0];
				title = form.Text;
				rows = Rows(list).ToList();
				foreach (int row in new int[] { 0, 1 })
				{
					list.SelectedItems.Clear();
					list.Items[row].Selected = true;
					// OnDoubleClick is protected, so it is called by reflection to raise
					// DoubleClick on the selected row without a mouse.
					typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(list, new object[] { EventArgs.Empty });
					// Row 0 was added without an exception, so the test expects no details dialog
					// and details still null here; row 1 then fills details with the IOException
					// text.
					if (row == 0) openedWithoutException = details != null;
				}
				form.Close();
			});
			Assert.False(openedWithoutException);
			Assert.Equal("Installation Errors", title);
			Assert.Equal(new string[] { "FATAL ERROR: Disk full", "ERROR: Copy failed", "WARNING: Old version",
				"WARNING: left in place", "INFORMATION: Done" }, rows);
			Assert.Contains("System.IO.IOException", details);
			Assert.Contains("access denied", details);
		}

		[Fact]
		public void ShowStartsAtTheCheckpointAndFilters()
		{
			ErrorLog.AddError("Before", null);
			// Only entries after this checkpoint appear in Show, and Show(true) also leaves out
			// the information entry.
			ErrorLog.SetCheckpoint();
			ErrorLog.AddInfo("Copied");
			ErrorLog.AddWarning("Slow disk");
			List<string> titles = new List<string>(), rows = new List<string>();
			Action<Form> read = form =>
			{
				titles.Add(form.Text);
				rows.AddRange(Rows((ListView)form.Controls.Find("logList", true)[0]));
				form.Close();
			};
			WhileShown(() => ErrorLog.Show(true), read);
			Assert.Equal(new string[] { "Installation Warnings" }, titles);
			Assert.Equal(new string[] { "WARNING: Slow disk" }, rows);

			ErrorLog.Clear();
			ErrorLog.AddInfo("Copied");
			// On a log holding only an information entry, these two calls together open one
			// window, titled Installation Log.
			WhileShown(() => ErrorLog.Show(false), read);
			WhileShown(() => ErrorLog.Show(true), read);
			Assert.Equal(new string[] { "Installation Warnings", "Installation Log" }, titles);
		}

		[Fact]
		public void CountsCoverTheWholeLog()
		{
			// Unlike Show, the counts include entries from before the checkpoint: 1 warning + 1
			// error = 2, and 3 entries in all.
			Assert.False(ErrorLog.HasWarningsOrErrors);
			ErrorLog.AddWarning("w");
			ErrorLog.SetCheckpoint();
			ErrorLog.AddError(new InvalidOperationException("e"));
			ErrorLog.AddInfo("i");
			Assert.Equal(2, ErrorLog.WarningAndErrorCount);
			Assert.True(ErrorLog.HasWarningsOrErrors);
			Assert.Equal(3, ErrorLog.Count);
			ErrorLog.Clear();
			Assert.Equal(0, ErrorLog.Count);
			Assert.False(ErrorLog.HasWarningsOrErrors);
		}

		[Fact]
		public void DetailsShowTheSections()
		{
			Exception x;
			try { throw new InvalidOperationException(@"bad {C:\x}"); }
			catch (Exception caught) { x = caught; }
			ErrorLog.Entry own = new ErrorLog.Entry(ErrorLog.Level.Error, x);
			Assert.StartsWith("Exception Class ---\r\nSystem.InvalidOperationException\r\n\r\nError Message ---\r\nbad {C:\\x}\r\n", own.Details);
			Assert.DoesNotContain("Exception Message", own.Details);
			Assert.Contains("StackTrace ---", own.Details);
			// RTF escapes braces and backslashes, so the RTF text holds \{, \\ and \} where the
			// plain details hold {, \ and }.
			Assert.Contains(@"bad \{C:\\x\}", own.DetailsAsRTF);

			ErrorLog.Entry other = new ErrorLog.Entry(ErrorLog.Level.Fatal, "Setup stopped", x);
			Assert.Contains("\r\nException Message ---\r\nbad {C:\\x}\r\n", other.Details);

			ErrorLog.Entry warning = new ErrorLog.Entry(ErrorLog.Level.Warning, "one\r\ntwo");
			// Each \n becomes \r\n without dropping the \r already there, hence one\r\r\ntwo. The
			// RTF text uses \line instead, and an entry without an exception has no details to
			// open.
			Assert.Equal("Warning Message ---\r\none\r\r\ntwo\r\n\r\n", warning.Details);
			Assert.Contains(@"one\linetwo", warning.DetailsAsRTF);
			Assert.False(warning.HasDetails);
			Assert.Contains("Fatal Error Message", new ErrorLog.Entry(ErrorLog.Level.Fatal, "f").Details);
			Assert.StartsWith("Information Message", new ErrorLog.Entry(ErrorLog.Level.Information, "i").Details);
		}

		[Fact]
		public void WriteFileWritesHeaderAndEachEntry()
		{
			string file = Path.GetTempFileName();
			// The 4000 # signs show that WriteFile replaces the file instead of appending to it.
			File.WriteAllText(file, new string('#', 4000));
			ErrorLog.AddInfo("Copied");
			ErrorLog.AddWarning("Slow disk");
			ErrorLog.WriteFile(file);
			string text = File.ReadAllText(file);
			File.Delete(file);
			Assert.StartsWith(Environment.NewLine + "[INSTALL LOG: ", text);
			Assert.Contains("Information Message ---\r\nCopied\r\n", text);
			Assert.Contains("Warning Message ---\r\nSlow disk\r\n", text);
			Assert.DoesNotContain("#", text);
			// There is one separator per entry, so two entries split the text into three pieces.
			Assert.Equal(2, text.Split(new string[] { "-------------------------\n" }, StringSplitOptions.None).Length - 1);
		}
	}
}
