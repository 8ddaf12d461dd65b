/*
 * A log entry with its id, text and date.
 */
using System;

namespace ConnectCsharpToMysql
{
    public class LogMessageData
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
    }
}
