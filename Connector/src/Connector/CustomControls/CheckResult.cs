/*
 * Three check outcomes: proceed, skip the current item, or skip all.
 */
namespace Connector.CustomControls
{
    public enum CheckResult
    {
        Ok,
        SkipItem,
        SkipAll
    }
}
