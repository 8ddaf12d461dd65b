/*
 * Two delegate types: one reports a status string, one maps an object to a file name.
 */
namespace ConnectCsharpToMysql
{
    public delegate void SetStatusDelegate(string statusString);

    public delegate string GetFileName(object item);
}
