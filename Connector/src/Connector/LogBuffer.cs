/*
 * Collects log text in memory and writes it to SQLite as a single InsertLogMessage record. A
 * BackgroundWorker loop started by the constructor flushes once the buffer is non-empty and no
 * message has arrived for WaitPeriod (2000 ms). AddMessage flushes earlier, before appending, when
 * MessageLimit messages or CharLimit characters would be reached. The StringBuilder doubles as the
 * lock shared by the caller threads and the worker. Dispose requests cancellation of the worker
 * and then flushes whatever remains.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Threading;

using ConnectCsharpToMysql;

namespace Connector
{
    internal class LogBuffer : IDisposable
    {
        private const int MessageLimit = 10000;
        private const int CharLimit = 4194304;
        private const int WaitPeriod = 2000;
        /// <summary>
        /// Capacity and maximum capacity are both CharLimit, so the buffer never reallocates.
        /// AddMessage flushes first when the new text would reach that limit.
        /// </summary>
        private readonly StringBuilder _logBuffer = new StringBuilder(CharLimit, CharLimit);

        private readonly SQLiteConnect _sqlite;
        private readonly ITimeGetter _timeGetter;
        /// <summary>
        /// Number of messages appended since the last successful flush; it is reset together with
        /// the buffer.
        /// </summary>
        private int _counter;
        private BackgroundWorker _worker;
        /// <summary>
        /// Time of the latest AddMessage call; the worker measures the idle gap from it before
        /// flushing.
        /// </summary>
        private DateTime _lastWriteOperation;

        public LogBuffer(SQLiteConnect sqlite, ITimeGetter timeGetter)
        {
            if (sqlite == null)
            {
                throw new ArgumentNullException("sqlite");
            }
            InitializeWorker();
            _sqlite = sqlite;
            _timeGetter = timeGetter;
        }

        private void InitializeWorker()
        {
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += WriteToLogInBackground;
            _worker.RunWorkerAsync();
        }

        private void WriteToLogInBackground(object sender, DoWorkEventArgs e)
        {
            var bw = (BackgroundWorker)sender;
            while (!bw.CancellationPending)
            {
                int sleepTime = WaitPeriod;
                // With an empty buffer, sleepTime stays at the full WaitPeriod.
                if (_logBuffer.Length > 0)
                {
                    var timeAfter = _timeGetter.CurrentTime - _lastWriteOperation;
                    if (timeAfter.TotalMilliseconds >= WaitPeriod)
                    {
                        lock (_logBuffer)
                        {
                            // A failed write keeps the text for the next round.
                            try
                            {
                                Flush();
                                // The loop rechecks at once; with the buffer now empty, the next
                                // round sleeps the full period.
                                sleepTime = 0;
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // Example: if the last message came 500 ms ago, the worker sleeps 1500 ms
                        // and wakes just as the quiet period ends.
                        sleepTime = WaitPeriod - (int)timeAfter.TotalMilliseconds;
                    }
                }

                if (sleepTime > 0)
                {
                    Thread.Sleep(sleepTime);
                }
            }
        }

        public void AddMessage(string text)
        {
            lock (_logBuffer)
            {
                _lastWriteOperation = _timeGetter.CurrentTime;
                // Example: with 4,194,000 characters buffered, a 500-character message gives
                // 4,194,500 >= 4,194,304, so the old text is written first and the new message
                // starts the next batch.
                if (_counter >= MessageLimit || _logBuffer.Length + text.Length >= CharLimit)
                {
                    Flush();
                }
                _logBuffer.Append(text);
                _counter++;
            }
        }

        public void Flush()
        {
            lock (_logBuffer)
            {
                if (_logBuffer.Length > 0)
                {
                    _sqlite.InsertLogMessage(_logBuffer.ToString(), _timeGetter.CurrentTime);
                    // These resets run only after InsertLogMessage returns, so a throwing insert
                    // leaves the text and count in place for a later flush.
                    _logBuffer.Length = 0;
                    _counter = 0;
                }
            }
        }

        public void Dispose()
        {
            // CancelAsync only sets the flag; the loop sees it after its current sleep. The Flush
            // below takes the same lock, so it cannot interleave with a worker flush.
            _worker.CancelAsync();
            Flush();
        }
    }
}
