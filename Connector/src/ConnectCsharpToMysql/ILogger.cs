/*
 * Logging contract with plain or importance-flagged messages and a Flush call.
 */
namespace ConnectCsharpToMysql
{
    internal interface ILogger
    {
        void AddLogMessage(string message);
        void AddLogMessage(string message, bool isImportant);
        void Flush();
    }
}
