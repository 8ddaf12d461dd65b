using Connector;

namespace ConnectCsharpToMysql
{
    /// <param name="index">index of directory to begin filtering</param>
    public delegate LocalDBFileEntry GetLocalDBFileEntry(int index);
}
