using System;

namespace ConnectCsharpToMysql
{
    interface ITimeGetter
    {
        /// <summary>
        /// The last UTC time the clock gave.
        /// </summary>
        DateTime CurrentTime { get; }
        /// <summary>
        /// The date chosen in the main menu's date picker.
        /// </summary>
        DateTime DatePickerTime { get; }
    }
}
