using System;
using System.Collections.Concurrent;
using System.Threading;
using LumenWorks.Framework.IO.Csv;
using log4net;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Data.SQLite;
#if NETCOREAPP
using Microsoft.Win32;
#endif

namespace pdfMachineMerge
{
    public class JobQ<T>
    {
        public delegate void DoWork(T job);
        public delegate void CleanupThread();

        public ConcurrentQueue<T> q;
        DoWork doWork;
        ILog log;

        public string threadName;
        private readonly object syncLock = new object();
        bool _running;
        int threadId;
        public CleanupThread cleanupThreadFunc = null;
        public bool running
        {
            get { lock (syncLock) { return _running; } }
            set { lock (syncLock) { _running = value; } }
        }
        bool _pause;
        public bool pause
        {
            get { lock (syncLock) { return _pause; } }
            set { lock (syncLock) { _pause = value; } }
        }
        bool _done;
        public bool done
        {
            get { lock (syncLock) { return _done; } }
            set { lock (syncLock) { _done = value; } }
        }

        public void start(string threadName, DoWork dowork)
        {

            log = LogManager.GetLogger(threadName);
            this.threadName = threadName;
            doWork = dowork;
            q = new ConcurrentQueue<T>();
            Thread t = new Thread(() => threadFunc());
            threadId = t.ManagedThreadId;
            running = true; // before the thread starts, so a clear() right after start() is not undone
            t.Start();
        }

        public void clear()
        {
            T job;
            while (q.TryDequeue(out job)) ;
            running = false;

            if (threadId > 0 && Thread.CurrentThread.ManagedThreadId != threadId)
            {
                // wait for finish here
                while (!done)
                {
                    Thread.Sleep(50);
                }
            }
        }

        void threadFunc()
        {
            while (running || q.Count > 0)
            {
                if (pause)
                {
                    Thread.Sleep(100);
                    continue;
                }

                T job;
                if (q.TryDequeue(out job) == false)
                {
                    Thread.Sleep(50);
                    continue;
                }

                if (running == false) break;

                try
                {
                    doWork(job);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    break; // cleanup still runs and done is set, so clear() does not wait forever
                }
            }

            if (cleanupThreadFunc != null)
            {
                cleanupThreadFunc();
            }
            done = true;
        }
    }

}
