/*
 * Delegate type for any method that takes one bool and returns nothing.
 */
namespace ConnectCsharpToMysql
{
    public delegate void BoolMethod(bool arg);
}
