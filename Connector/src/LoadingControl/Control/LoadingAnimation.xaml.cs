using System.Windows.Controls;

namespace LoadingControl.Control
{
    /// <summary>
    /// Interaction logic for LoadingAnimation.xaml
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        /// <summary>
        /// Starts on Loaded: 18 blocks, 20° apart, fade in 0.05 s steps.
        /// </summary>
        public LoadingAnimation()
        {
            InitializeComponent();
        }
    }
}
