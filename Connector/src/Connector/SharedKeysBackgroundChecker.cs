/*
 * Polls the main window for newly shared files on a BackgroundWorker thread. While running, the
 * loop calls CheckNewSharedFiles at most once per five-minute interval and sleeps five seconds
 * between tests. When a check returns true, it queues NotifyShareFiles on the window's dispatcher
 * so the notification runs on the UI thread. Start resets the last-check time so the first pass
 * checks at once. Stop cancels and drops the worker so a later Start builds a new one. Dispose and
 * the finalizer release the worker still held.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Connector
{
    using Connector.CustomControls;

    internal class SharedKeysBackgroundChecker
    {
        private MainWindowControl _parent;
        private BackgroundWorker _worker;
        private DateTime _lastCheck;
        private TimeSpan _checkInterval = TimeSpan.FromMinutes(5);
        private TimeSpan _sleepTime = TimeSpan.FromSeconds(5);
        private TimeSpan _backgroundTreadWaitPeriod = TimeSpan.FromSeconds(1);

        public SharedKeysBackgroundChecker(MainWindowControl parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _parent = parent;
            CreateWorker();
        }

        private void CreateWorker()
        {
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += worker_DoWork;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After Stop the field is null, so this handler is where a stopped worker gets
            // disposed once its loop ends.
            var worker = (BackgroundWorker)sender;
            worker.Dispose();
        }

        public void Start()
        {
            if (_worker == null)
            {
                CreateWorker();
            }
            // MinValue makes now - _lastCheck exceed the interval on the first pass, so the first
            // check runs immediately.
            _lastCheck = DateTime.MinValue;
            // RunWorkerAsync throws InvalidOperationException on a busy worker, so a repeated
            // Start only resets the timer.
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        public void Stop()
        {
            if (_worker != null)
            {
                _worker.CancelAsync();
                // Dropping the reference lets the next Start create a fresh worker instead of
                // waiting; the cancelled loop exits after its current sleep or check.
                _worker = null;
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            while (worker != null && !worker.CancellationPending)
            {
                var now = DateTime.Now;
                // Example: after a check at minute 0, passes at 4:58 only sleep; the pass after
                // 5:00 runs the check.
                if (now - _lastCheck > _checkInterval)
                {
                    _lastCheck = now;
                    // A failed check is tried again at the next interval.
                    try
                    {
                        if (_parent.CheckNewSharedFiles())
                        {
                            // BeginInvoke queues the call without waiting, so the worker continues
                            // its loop at once.
                            _parent.Dispatcher.BeginInvoke(new Action(_parent.NotifyShareFiles));
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
                else
                {
                    Thread.Sleep(_sleepTime);
                }
            }
        }

        public void Dispose()
        {
            if (_worker != null)
            {
                // Disposing a BackgroundWorker does not stop a running DoWork; the loop ends only
                // when it sees the cancellation flag.
                if (_worker.IsBusy)
                {
                    _worker.CancelAsync();
                }

                _worker.Dispose();
                _worker = null;
                // After an explicit Dispose the finalizer is no longer run for this object.
                GC.SuppressFinalize(this);
            }
        }

        ~SharedKeysBackgroundChecker()
        {
            if (_worker != null)
            {
                Dispose();
            }
        }
    }
}
