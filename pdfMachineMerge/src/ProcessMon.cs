/*
 * Exits the program when the process whose id is held in the static procId stops, using a WMI
 * process-stop watcher started by the constructor; each instance starts its own watcher.
 */
using System;

namespace pdfMachineMerge
{
	public class ProcessMon
	{
		public static IntPtr procId = IntPtr.Zero;

		public ProcessMon()
		{
			// watches for stopped processes and exits the program when the process procId stops.
			System.Management.ManagementEventWatcher w = new System.Management.ManagementEventWatcher(new System.Management.WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace"));
			w.EventArrived += new System.Management.EventArrivedEventHandler(stopWatch_EventArrived);
			w.Start();
		}

		private static void stopWatch_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
		{
			// The event's ProcessID and procId are compared as strings, and a match exits the
			// program at once.
			if (e.NewEvent.Properties["ProcessID"].Value.ToString() == procId.ToString())
			{
				Program.exit();
			}
		}
	}
}
