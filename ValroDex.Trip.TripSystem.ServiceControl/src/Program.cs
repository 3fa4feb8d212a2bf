using System;
using System.Windows.Forms;

namespace ValroDex.Trip.TripSystem.ServiceControl
{
    static class Program
    {
        /// <summary>
        /// The first argument is the install directory, ending in a backslash.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new ServiceControlForm(args[0]));
        }
    }
}
