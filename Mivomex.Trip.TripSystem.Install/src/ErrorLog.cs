using System;
using System.Collections.Generic;
using System.Text;

namespace Mivomex.Trip.TripSystem.Install
{
	/// <summary>
	/// Static, process-wide log shared by all callers. Entries are kept in the order added, and
	/// checkpoint marks where the current section starts for Show.
	/// </summary>
	public class ErrorLog
	{
		/// <summary>
		/// A lower value means a more severe entry. Fatal, Error and Warning count as problems in
		/// the counts and in Show's filter, and Information does not.
		/// </summary>
		public enum Level { Fatal=0, Error=1, Warning=2, Information=3 }

		/// <summary>
		/// One log item. The exception may be null, and then only the message and level are
		/// rendered.
		/// </summary>
		public class Entry 
		{
			private string message;
			private Exception exception;
			private Level level = Level.Error;

			public Entry(Level level, string message)
			{
				this.level = level;
				this.message = message;
				this.exception = null;
			}

			/// <summary>
			/// x must not be null, because its Message is read here.
			/// </summary>
			public Entry(Level level, Exception x)
			{
				this.level = level;
				this.message = x.Message;
				this.exception = x;
			}

			public Entry(Level level, string message, Exception x)
			{
				this.level = level;
				this.message = message;
				this.exception = x;
			}

			public Level Level
			{
				get { return level;  }
			}

			public string Message
			{
				get { return message; }
			}

			public bool HasDetails 
			{
				// Only entries with an exception have details, and the dialog opens the details
				// view only for these.
				get { return exception != null; }
			}

			/// <summary>
			/// Writes a bold heading in font f1, then the content in font f0. Carriage returns are
			/// dropped and newlines become \line, so "a\r\nb" renders as "a\lineb". Backslashes and
			/// braces get a leading backslash, so "{C:\x}" becomes "\{C:\\x\}". Content must not be
			/// null.
			/// </summary>
			private void RenderRTFSection(StringBuilder sb, string name, string content) 
			{
				sb.Append(@"{\pard\f1\b" + "\n");
				sb.Append(name);
				sb.Append("\n" + @"\line\par} ");

				StringBuilder conversion = new StringBuilder();
				foreach (Char c in content)  
				{
					if (c != '\r') // Ignore LineFeed chars
					{
						if (c == '\n') // "Hard Return" New Line chars
						{
							conversion.Append(@"\line");
							continue;
						}

						// If included, need to escape the RTF Big 3
						if (c == '\\' || c == '{' || c == '}')
						{
							conversion.Append(@"\");
						}

						// Apparently, other than the Big 3 and LineFeed/Returns
						// you can add pretty much anything else raw.
						conversion.Append(c);
					}
				}

				sb.Append(@"{\pard\f0\plain" + "\n");
				sb.Append(conversion.ToString());
				sb.Append("\n" + @"\line\line\par}" + "\n");
			}

			/// <summary>
			/// Gets a RTF representation of the details - used for rendering
			/// in the UI for this log entry (e.g. DetailsDialog)
			/// </summary>
			public string DetailsAsRTF 
			{
				get 
				{
					StringBuilder sb = new StringBuilder();

					// Open RTF Doc and specify a default font
					sb.Append(@"{\rtf1\ansi");
					sb.AppendFormat(@"\fcharset{0}", 
						Encoding.Default.CodePage);
					sb.Append(@"\uc1\deff0");
				
					// Assemble Font table (stating codepage again, 
					// just in case), one group per font
					sb.Append(@"{\fonttbl");
					sb.Append(@"{\f0\fmodern Courier New\fprq1\pnfs20;");
					sb.Append(@"}{\f1\fswiss Helvetica\fprq2\pnfs32;");
					sb.Append(@"}}" + "\n");
				
					// Each exception property gets a section only when it has a value. The
					// exception message is skipped when it equals the entry message, so entries
					// built from the exception alone don't show it twice.
					if (exception != null) 
					{
						RenderRTFSection(sb, "Exception Class",	exception.GetType().FullName);
						RenderRTFSection(sb, "Error Message", message);
						// message must not be null when an exception is attached, since Equals is
						// called on it.
						if (!message.Equals(exception.Message)) 
						{
							RenderRTFSection(sb, "Exception Message", exception.Message);
						}
						if (exception.HelpLink != null && exception.HelpLink.Length > 0) 
						{
							RenderRTFSection(sb, "HelpLink", exception.HelpLink);
						}
						if (exception.Source != null && exception.Source.Length > 0) 
						{
							RenderRTFSection(sb, "Source", exception.Source);
						}
						if (exception.StackTrace != null && exception.StackTrace.Length > 0) 
						{
							RenderRTFSection(sb, "StackTrace", exception.StackTrace);
						}
						if (exception.TargetSite != null) 
						{
							RenderRTFSection(sb, "TargetSite", exception.TargetSite.ToString());
						}
					} 
					else 
					{
						// Information and any other value fall to the default heading.
						switch(level) 
						{
							case Level.Warning:
								RenderRTFSection(sb, "Warning Message", message);
								break;
							case Level.Error:
								RenderRTFSection(sb, "Error Message", message);
								break;
							case Level.Fatal:
								RenderRTFSection(sb, "Fatal Error Message", message);
								break;
							default:
								RenderRTFSection(sb, "Information Message", message);
								break;
						}
					}
					sb.Append(@"{\pard\f0\plain" + "\n");
					sb.Append("   ");
					sb.Append("\n" + @"\line\line\par}" + "\n");

					// Closes the group opened by the {\rtf1 header. The braces must balance or the
					// RTF won't load.
					sb.Append("}");
					return sb.ToString();
				}
			}

			/// <summary>
			/// Gets a .Net framework (C#) friendly representation of the details
			/// </summary>
			public string Details 
			{
				get 
				{
					// Plain-text form of the same sections, used for the log file. Sections are
					// separated by blank lines.
					StringBuilder sb = new StringBuilder();

					if (exception != null) 
					{
						sb.AppendFormat("Exception Class ---\n{0}\n", exception.GetType().FullName);
						sb.AppendFormat("\nError Message ---\n{0}\n", message);
						if (!message.Equals(exception.Message)) 
						{
							sb.AppendFormat("\nException Message ---\n{0}\n", exception.Message);
						}
						if (exception.HelpLink != null && exception.HelpLink.Length > 0) 
						{
							sb.AppendFormat("\nHelpLink ---\n{0}\n", exception.HelpLink);
						}
						if (exception.Source != null && exception.Source.Length > 0) 
						{
							sb.AppendFormat("\nSource ---\n{0}\n", exception.Source);
						}
						if (exception.StackTrace != null && exception.StackTrace.Length > 0) 
						{
							sb.AppendFormat("\nStackTrace ---\n{0}\n", exception.StackTrace);
						}
						if (exception.TargetSite != null) 
						{
							sb.AppendFormat("\nTargetSite ---\n{0}\n", exception.TargetSite.ToString());
						}
					} 
					else 
					{
						switch(level) 
						{
							case Level.Warning:
								sb.AppendFormat("Warning Message ---\n{0}\n", message);
								break;
							case Level.Error:
								sb.AppendFormat("Error Message ---\n{0}\n", message);
								break;
							case Level.Fatal:
								sb.AppendFormat("Fatal Error Message ---\n{0}\n", message);
								break;
							default:
								sb.AppendFormat("Information Message ---\n{0}\n", message);
								break;
						}
					}
					sb.Append("\n");

					// Every "\n" becomes "\r\n". Text that already holds "\r\n" ends up as
					// "\r\r\n".
					sb.Replace("\n", "\r\n");
					return sb.ToString();
				}
			}
		}


		/// <summary>
		/// Log messages
		/// </summary>
		private static List<Entry> entries = new List<Entry>();


		/// <summary>
		///  Checkpoint to zero entries up until
		/// </summary>
		private static int checkpoint = 0;


		/// <summary>
		/// Add a log entry
		/// </summary>
		/// <param name="entry"></param>
		public static void Add(Entry entry)
		{
			// The entry is stored as given. A null entry would throw later, when the counts or
			// Show read its Level.
			entries.Add(entry);
		}


		/// <summary>
		/// Add a fatal error log entry
		/// </summary>
		/// <param name="message"></param>
		/// <param name="x"></param>
		public static void AddFatal(string message, Exception x) 
		{
			entries.Add(new Entry(Level.Fatal, message, x));
		}

		/// <summary>
		/// Add an error log entry
		/// </summary>
		/// <param name="message"></param>
		/// <param name="x"></param>
		public static void AddError(string message, Exception x) 
		{
			entries.Add(new Entry(Level.Error, message, x));
		}


		/// <summary>
		/// Add an error log entry using the default error message of the exception
		/// </summary>
		/// <param name="x"></param>
		public static void AddError(Exception x) 
		{
			// The message comes from x, so x must not be null.
			entries.Add(new Entry(Level.Error, x));
		}

		
		/// <summary>
		/// Add a warning log entry
		/// </summary>
		/// <param name="message"></param>
		/// <param name="x"></param>
		public static void AddWarning(string message, Exception x) 
		{
			entries.Add(new Entry(Level.Warning, message, x));
		}


		/// <summary>
		/// Add a warning log entry
		/// </summary>
		/// <param name="message"></param>
		public static void AddWarning(string message) 
		{
			// With no exception, the entry has no details to open in the dialog.
			entries.Add(new Entry(Level.Warning, message, null));
		}


		/// <summary>
		/// Add an informational entry
		/// </summary>
		/// <param name="message"></param>
		public static void AddInfo(string message) 
		{
			entries.Add(new Entry(Level.Information, message, null));
		}


		/// <summary>
		/// Checkpoint the log - store the position of the last
		/// log entry to seperate sections of the log in the future
		/// </summary>
		public static void SetCheckpoint()
		{
			// The the last registered log entry so we can separate out the messages
			checkpoint = entries.Count;
		}


		/// <summary>
		/// Count of errors plus warnings
		/// </summary>
		public static int WarningAndErrorCount 
		{
			get 
			{
				// Counts over the whole log, not just the section since the checkpoint.
				int result = 0;

				foreach (Entry entry in entries) 
				{
					if (entry.Level == Level.Error || entry.Level == Level.Fatal || entry.Level == Level.Warning) 
					{
						result++;
					}
				}

				return result;
			}

		}


		/// <summary>
		/// Flag to indicate there are any warnings or errors in the log
		/// </summary>
		public static bool HasWarningsOrErrors
		{
			// Also checks the whole log, ignoring the checkpoint. It stops at the first problem
			// entry.
			get
			{
				foreach (Entry entry in entries)
				{
					if (entry.Level == Level.Error || entry.Level == Level.Fatal || entry.Level == Level.Warning)
					{
						return true;
					}
				}

				return false;
			}
		}


		/// <summary>
		/// Clear the log
		/// </summary>
		public static void Clear() 
		{
			// This is actually quite an unlikely scenario. 
			entries.Clear();
			// Resets the checkpoint as well. A stale value, say 5 with 3 new entries, would make
			// Show display nothing.
			checkpoint = 0;
		}


		/// <summary>
		/// Get the count of entries in the log
		/// </summary>
		public static int Count 
		{
			get { return entries.Count; }
		}


		/// <summary>
		/// Write all log entries to the given file
		/// </summary>
		/// <param name="filename"></param>
		public static void WriteFile(string filename)
		{
			// Any failure here is swallowed, and the caller is not told that the file was not
			// written.
			try 
			{

				System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs))
				{
				
					sw.WriteLine();
					// Each write adds a header with the local time.
					sw.WriteLine("[INSTALL LOG: "+ DateTime.Now.ToString()+"]");
					sw.WriteLine();
				
					foreach (Entry entry in entries)
					{
						sw.WriteLine(entry.Details);
						sw.WriteLine("----------------------------------------------------------------------");
					}

					sw.Flush();
					sw.Close();
				}
			}
			catch (Exception) 
			{
				// Writing the the install.log is not as critical as the install itself - just ignore
			}
		}


		/// <summary>
		/// Display the log entries since the last checkpoint as messages
		/// </summary>
		/// <param name="warningsAndErrorsOnly"></param>
		public static void Show(bool warningsAndErrorsOnly) 
		{
			List<Entry> shown;

			// The warnings-only filter also starts at the checkpoint.
			if (warningsAndErrorsOnly)
			{
				shown = new List<Entry>();
				for (int i = checkpoint; i < entries.Count; i++)
				{
					Entry entry = entries[i];
					if (entry.Level == Level.Warning || entry.Level == Level.Error || entry.Level == Level.Fatal)
					{
						shown.Add(entry);
					}
				}
			}
			else if (checkpoint > 0)
			{
				shown = new List<Entry>();
				for (int i = checkpoint; i < entries.Count; i++)
				{
					shown.Add(entries[i]);
				}
			}
			else
			{
				// With no checkpoint, the dialog gets the static list itself rather than a copy.
				// It only reads it.
				shown = entries;
			}

			// An empty section shows no dialog.
			if (shown.Count > 0)
			{
				// ShowErrorLog opens a modal dialog, so Show blocks until the user closes it.
				InstallErrorDialog dialog = new InstallErrorDialog();
				dialog.ShowErrorLog(shown);
				dialog.Dispose();
			}
		}
	}
}
