using Fleck;
using System;
using log4net;
using HttpServer;
using HttpServer.Sessions;
using static System.Windows.Forms.MessageBox;
using System.Windows.Forms;

namespace pdfMachineMerge {
	public class WSserver {
		public enum State {start, open, closed, closing};
		public State state;
		private WebSocketServer server;
		private IWebSocketConnection sock;
		private ILog log = LogManager.GetLogger("WSserver");
		private ILog logger = LogManager.GetLogger("Fleck");
		public WSserver() {
			// Fleck's debug messages are dropped; errors and warnings keep their level, and
			// everything else is logged as info.
			FleckLog.LogAction = (level, message, ex) => {
				switch(level) {
					case LogLevel.Debug	: break;
					case LogLevel.Error : logger.Error(message, ex);  break;
					case LogLevel.Warn	: logger.Warn(message, ex);   break;
					default: logger.Info(message, ex); break;
				}
			};
			server = new WebSocketServer("ws://127.0.0.1:8181");
			server.RestartAfterListenError = true;
			server.Start(socket => {
				// Only the latest connection is kept, so send goes to the most recent client.
				sock = socket;
				socket.OnOpen    += open;
				socket.OnClose   += closing;
				socket.OnMessage = message => socket.Send(message);
			});
			state = State.start;
			System.Timers.Timer t = new System.Timers.Timer();			// setup a timer to warn that websocket is not running.  websocket only runs if chrome.exe is installed and accessible.
			t.Elapsed += (object sender, System.Timers.ElapsedEventArgs args) => {
				t.Stop();
				if(state == State.start) {
					string msg = "Could not find chrome / chromium session - exiting";
					log.Error(msg);
					MessageBox.Show("This can happen if you started pdfMachineMerge under a different user than your current session.", msg);
					System.Environment.Exit(0);
				}
			};
			t.Interval = 8000; // ms
			t.Start();
		}

		public void send(string msg) {
			sock.Send(msg);
		}

		public void open() {
			state = State.open;
		}
		public void closing() {
			state = State.closing;
			System.Timers.Timer t = new System.Timers.Timer();			// start timer to track if reconnect
			t.Elapsed += (object sender, System.Timers.ElapsedEventArgs args) => {
				// If open fired within these three seconds the state stays open; otherwise it
				// becomes closed.
				if(state == State.closing) {
					state = State.closed;
				}
				t.Stop();
			};
			t.Interval = 3000; // ms
			t.Start();
		}
	}
}
