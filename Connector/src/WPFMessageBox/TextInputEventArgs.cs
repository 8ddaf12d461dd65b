using System;

namespace WPFMessageBox
{
    /// <summary>
    /// The answer to a text prompt: DialogResult is true for OK.
    /// </summary>
    public class TextInputEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }
        public string PromptResult { get; set; }
    }
}
