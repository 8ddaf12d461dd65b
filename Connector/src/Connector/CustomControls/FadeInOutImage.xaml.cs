/*
 * Makes the button inside this user control pulse by animating its opacity while the IsFlashing
 * dependency property is true. The constructor builds one storyboard after the XAML has created
 * the button. The property-changed callback starts or stops that same storyboard, and the
 * Visibility property copies its value onto the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Connector.CustomControls
{
    /// <summary>
    /// Interaction logic for FadeInOutImage.xaml
    /// </summary>
    public partial class FadeInOutImage : UserControl
    {
        /// <summary>
        /// Built once by PrepareAnimation and reused by every IsFlashing change, so Begin and Stop
        /// always act on this one instance.
        /// </summary>
        private Storyboard _storyBoard;

        private DoubleAnimation _animation;

        public static readonly DependencyProperty IsFlashingProperty = DependencyProperty.Register(
            "IsFlashing", typeof(bool), typeof(FadeInOutImage), new FrameworkPropertyMetadata(false, OnIsFlashingChanged));

        public bool IsFlashing
        {
            get { return (bool)GetValue(IsFlashingProperty); }
            set { SetValue(IsFlashingProperty, value); }
        }

        // Runs for every change, from bindings and styles too, which don't call the setter.
        private static void OnIsFlashingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var storyBoard = ((FadeInOutImage)d)._storyBoard;
            if ((bool)e.NewValue)
            {
                storyBoard.Begin();
            }
            else
            {
                storyBoard.Stop();
            }
        }

        public Button ButtonControl
        {
            get { return this.button; }
        }

        public FadeInOutImage()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the storyboard targets button, which the
            // XAML load creates.
            PrepareAnimation();
        }

        private void PrepareAnimation()
        {
            _storyBoard = new Storyboard();

            _animation = new DoubleAnimation();
            _animation.Name = "FadeInOut";
            _animation.RepeatBehavior = RepeatBehavior.Forever;
            _animation.To = 1.0;
            _animation.From = 0.0;
            // With AutoReverse the opacity climbs from 0 to 1 in one second and falls back in the
            // next, so each pulse lasts two seconds and repeats forever.
            _animation.AutoReverse = true;
            _animation.Duration = System.TimeSpan.FromSeconds(1.0);

            Storyboard.SetTarget(_storyBoard, this.button);
            Storyboard.SetTargetProperty(_storyBoard, new PropertyPath(
                 "Opacity", new object[] { }));

            _storyBoard.Children.Add(_animation);
        }

        /// <summary>
        /// This hides the base property rather than overriding it, so only sets made through a
        /// FadeInOutImage reference reach the button; bindings and styles set the base value alone.
        /// </summary>
        public new Visibility Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                base.Visibility = value;
                button.Visibility = value;
            }
        }
    }
}
