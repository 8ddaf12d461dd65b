/*
 * Holds the button captions, default title and text direction for a message box, set by the
 * constructor to English captions, an empty title and left-to-right flow, and each one can be
 * overwritten afterwards.
 */
using System.Windows;

namespace WPFMessageBox
{
    public class MessageResource
    {
        public MessageResource()
        {
            MessageDefaultTitle = "";
            OkButtonText = "OK";
            CancelButtonText = "Cancel";
            YesButtonText = "Yes";
            NoButtonText = "No";

            FlowDirection = FlowDirection.LeftToRight;
        }

        public string OkButtonText { get; set; }

        public string CancelButtonText { get; set; }

        public string YesButtonText { get; set; }

        public string NoButtonText { get; set; }

        public string MessageDefaultTitle { get; set; }

        public FlowDirection FlowDirection { get; set; }
    }
}
