using System;
using System.IO;
using System.Configuration.Install;
using System.Collections.Generic;

namespace Mivomex.Trip.TripSystem.Install
{
	/// <summary>
	/// Utility to work with the services file
	/// </summary>
	public class ServicesFile
	{

		/// <summary>
		/// Add a port to the services file
		/// </summary>
		/// <param name="servicename">The service name</param>
		/// <param name="port">The service port</param>
		/// <param name="protocol">The service protocol</param>
		/// <param name="comment">The comment</param>
		public static void  Add(String servicename, int port, String protocol, String comment) 
		{
			// Load in services file
			String windir = System.Environment.GetEnvironmentVariable("windir");
			// Built from %windir%. If windir is unset, the path is rooted on the current drive.
			String services = windir+"\\System32\\drivers\\etc\\services";

			// I at least don't know where on Win2K it is (sigh)
			if (!File.Exists(services))
			{
				throw new InstallException("Unable to locate services file - cannot configure pctdbs port!");
			}

			// Check if it is already in the file (rerunning install)
			bool alreadyListed = false;
			String[] lines = File.ReadAllLines(services);
			foreach(String line in lines)
			{
				// The line's first field must be servicename itself. On a match the file is left
				// untouched, and the port and protocol are not updated.
				String[] fields = line.Trim().Split(' ', '\t');
				if (fields[0].Equals(servicename))
				{
					alreadyListed = true;
					break;
				}
			}

			if (!alreadyListed)
			{
				List<String> content = new List<String>(lines.Length + 1);
				foreach(String line in lines)
				{
					content.Add(line);
				}
				// Example line: "svc          5000/tcp                           #note".
				content.Add(String.Format("{0}          {1}/{2}                           #{3}", servicename, port, protocol, comment));

				// Backup the services file, in case the reporter hoaches something up
				File.Copy(services, String.Format("{0}.old", services), true);
				// The .old copy is overwritten each time, so it holds the file as read just before
				// this write.
				File.WriteAllLines(services, content.ToArray());
			}
		}
	}
}
