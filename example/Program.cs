using System;
using Mivomex.Trip.TripSystem.Install;

namespace Example
{
	/// <summary>
	/// Does an installer's part: registers a port in %windir%\System32\drivers\etc\services, logs
	/// the outcome, writes the log to the file named by the first argument and shows it.
	/// </summary>
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				ServicesFile.Add("pctdbs", 5500, "tcp", "TRIPsystem database server");
				ErrorLog.AddInfo("Added the pctdbs port to the services file");
			}
			catch (Exception x)
			{
				ErrorLog.AddError(x);
			}
			ErrorLog.WriteFile(args[0]);
			ErrorLog.Show(false);
		}
	}
}
