/*
 * Creates and drives an Internet Explorer COM instance with its menus and bars hidden, and prints
 * a URL to a file by printing without a prompt and polling until the output file appears. Static
 * helpers find the top-level window whose title contains the program title, hand its process id to
 * ProcessMon so the program exits when that process stops, and set that window's icon and title. A
 * timer handler repeats the search on each tick and, on its sixth tick, exits the program if no
 * process was found.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using log4net;

namespace pdfMachineMerge
{
	// wraps an Internet Explorer instance driven through COM
	public class IEWrap
	{
		private const int WM_SETICON = 0x0080;
		private const int ICON_SMALL = 0;
		private const int ICON_BIG = 1;

		public delegate bool CallBackPtr(int hwnd, int lParam);

		private SHDocVw.InternetExplorer ie;
		public SHDocVw.IWebBrowser2 wb2;
		/// <summary>
		/// Kept in a static field so the delegate passed to EnumWindows stays reachable and is not
		/// garbage collected while native code may still call it.
		/// </summary>
		private static CallBackPtr callBackPtr;
		public static System.Timers.Timer timer;
		private static int numTrys;

		[DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindow(string strClassName, string strWindowName);

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Auto)]
		private static extern int SetWindowText(IntPtr hWnd, string text);

		[DllImport("user32.dll", EntryPoint = "DrawMenuBar")]
		public static extern int DrawMenuBar(int currentWindow);

		[DllImport("user32.dll", EntryPoint = "EnumWindows")]
		private static extern int EnumWindows(CallBackPtr callPtr, int lPar);

		[DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport("USER32.DLL", EntryPoint = "GetWindowThreadProcessId")]
		private static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, out IntPtr processId);

		// finds the window holding the program title, watches its process and sets its icon
		public static bool checkWindow(int hwnd, int lParam)
		{
			// EnumWindows calls this once per top-level window; returning false stops the
			// enumeration at the first window whose title contains Program.title.
			StringBuilder title = new StringBuilder(1000);
			GetWindowText((IntPtr)hwnd, title, title.Capacity);
			if (title.ToString().IndexOf(Program.title) >= 0)
			{
				IntPtr processId = IntPtr.Zero;
				GetWindowThreadProcessId((IntPtr)hwnd, out processId);
				// The watcher starts before procId is set; its handler reads the static procId on
				// each stop event, and each match creates another watcher.
				new ProcessMon();
				ProcessMon.procId = processId;
				SetIcon((IntPtr)hwnd);
				return false;
			}
			return true;
		}

		public static void SetIcon(IntPtr hwnd)
		{
			// The icon is loaded from the web directory, and its handle is sent as both the small
			// and the big icon.
			System.Drawing.Icon icon = new System.Drawing.Icon(Program.getWebDir() + "favicon.ico");
			SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_SMALL, icon.Handle);
			SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_BIG, icon.Handle);
			SetWindowText(hwnd, Program.title);
		}

		public IEWrap(bool visible)
		{
			ie = (SHDocVw.InternetExplorer)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0002DF01-0000-0000-C000-000000000046")));
			wb2 = ie;
			wb2.Visible = visible;
			wb2.MenuBar = false;
			wb2.ToolBar = 0;
			wb2.StatusBar = false;
			wb2.AddressBar = false;
		}

		public void waitUntilReady()
		{
			// Spins, pumping window messages, until the page reports complete, with no time limit.
			while (wb2.ReadyState != SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE)
			{
				Application.DoEvents();
			}
		}

		public void quit()
		{
			try
			{
				// Any COM failure raised by Quit is ignored.
				ie.Quit();
			}
			catch (COMException)
			{
			}
		}

		public void printToFile(string url, string filename)
		{
			// An existing file is deleted first so that the polling below can only succeed on
			// newly printed output.
			if (File.Exists(filename))
				File.Delete(filename);

			try
			{
				object empty = null;
				wb2.Navigate(url, ref empty, ref empty, ref empty, ref empty);
				waitUntilReady();
				// The registry is set up for the output file name after the page has loaded and
				// before ExecWB prints without a dialog.
				RegUtils.setupRegForPrint(filename);
				object inArg = empty;
				object outArg = empty;
				wb2.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINT, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref inArg, ref outArg);
			}
			catch (COMException ex)
			{
				throw new Exception("Internet Explorer print is failing." + ex.Message + "Check for errors in your HTML. Also,  try running pdfMachine merge as Administrator.", ex);
			}

			// wait for the printed file to appear
			int i;
			// Polls every 100 ms for up to 1000 tries, about 100 seconds, pumping messages between
			// checks.
			for (i = 0; i < 1000; i++)
			{
				System.Threading.Thread.Sleep(100);
				Application.DoEvents();
				if (File.Exists(filename))
					break;
			}
			if (i >= 1000)
				throw new Exception("trouble printing to file: " + filename);
		}

		private static void tmrTimersTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// numTrys is compared before it is incremented, so the window search runs on the first
			// five ticks and the sixth tick stops the timer, exiting the program if procId is
			// still zero.
			if (numTrys++ == 5)
			{
				if (ProcessMon.procId == IntPtr.Zero)
				{
					string msg = "unable to find IE process - shutting down";
					LogManager.GetLogger("shutdown").Error(msg);
					MessageBox.Show(msg, Program.title + " - Error starting up");
					Program.exit();
				}
				timer.Stop();
				return;
			}

			try
			{
				callBackPtr = new CallBackPtr(checkWindow);
				EnumWindows(callBackPtr, 0);
			}
			catch (Exception ex)
			{
				LogManager.GetLogger("shutdown").Error("enumWindows failed: " + ex);
			}
		}

		private static void onQuit()
		{
			Program.exit();
		}
	}
}
