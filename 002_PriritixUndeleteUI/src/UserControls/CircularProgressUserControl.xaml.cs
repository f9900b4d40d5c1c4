/*
 * Shows a busy spinner. Nine dots are laid out on a circle when the control loads, and a
 * dispatcher timer rotates the ring. On becoming visible, a 150 ms delay runs first; then the
 * control turns opaque and rotates 36 degrees every 100 ms. Hiding or unloading stops the timer
 * and makes the control transparent. One timer serves both phases by swapping its Tick handler.
 */
namespace Priritix.Undelete.UI.UserControls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for CircularProgressUserControl.xaml
    /// </summary>
    public partial class CircularProgressUserControl
    {
        /// <summary>
        /// One brush shared by all nine dots; the change callback copies each new value onto the
        /// Fill of C0 to C8.
        /// </summary>
        public static readonly DependencyProperty ProgressBrushProperty =
            DependencyProperty.Register("ProgressBrush", typeof(Brush), typeof(CircularProgressUserControl), new FrameworkPropertyMetadata(Brushes.White, OnProgressBrushChanged));

        private readonly DispatcherTimer _animationTimer;

        public CircularProgressUserControl()
        {
            InitializeComponent();
            // The timer is created on this control's dispatcher, so its Tick handlers run on the
            // UI thread.
            _animationTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
        }

        public Brush ProgressBrush
        {
            get { return (Brush)GetValue(ProgressBrushProperty); }
            set { SetValue(ProgressBrushProperty, value); }
        }

        private static void OnProgressBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (CircularProgressUserControl)d;
            control.C0.Fill = (Brush)e.NewValue;
            control.C1.Fill = (Brush)e.NewValue;
            control.C2.Fill = (Brush)e.NewValue;
            control.C3.Fill = (Brush)e.NewValue;
            control.C4.Fill = (Brush)e.NewValue;
            control.C5.Fill = (Brush)e.NewValue;
            control.C6.Fill = (Brush)e.NewValue;
            control.C7.Fill = (Brush)e.NewValue;
            control.C8.Fill = (Brush)e.NewValue;
        }

        private void StartDelay()
        {
            _animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
            _animationTimer.Tick += StartSpinning;
            _animationTimer.Start();
        }

        private void StartSpinning(object sender, EventArgs e)
        {
            // Swaps the one-shot delay handler for the repeating rotation handler; without the
            // removal, the delay handler would run again every 100 ms.
            _animationTimer.Stop();
            _animationTimer.Tick -= StartSpinning;
            _animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _animationTimer.Tick += HandleAnimationTick;
            _animationTimer.Start();
            Opacity = 1;
        }

        private void StopSpinning()
        {
            _animationTimer.Stop();
            // Both handlers are removed because stopping can happen during either phase; removing
            // a handler that is not attached does nothing.
            _animationTimer.Tick -= StartSpinning;
            _animationTimer.Tick -= HandleAnimationTick;
            Opacity = 0;
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // 36 degrees is the spacing between dots, so each tick moves the ring one slot; the
            // modulo wraps 324 + 36 = 360 back to 0.
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            SetPosition(C0, 0);
            SetPosition(C1, 1);
            SetPosition(C2, 2);
            SetPosition(C3, 3);
            SetPosition(C4, 4);
            SetPosition(C5, 5);
            SetPosition(C6, 6);
            SetPosition(C7, 7);
            SetPosition(C8, 8);
        }

        private void SetPosition(System.Windows.Shapes.Ellipse ellipse, double sequence)
        {
            // Places dot n at angle π(0.2n + 1) on a radius-50 circle centred at (50, 50): n = 0
            // gives Left 50, Top 0; n = 1 gives about Left 20.6, Top 9.5. Each step is 36 degrees,
            // so dots 0 to 8 leave one slot empty.
            ellipse.SetValue(Canvas.LeftProperty, 50 + (Math.Sin(Math.PI*((0.2*sequence)+1))*50));
            ellipse.SetValue(Canvas.TopProperty, 50 + (Math.Cos(Math.PI*((0.2*sequence)+1))*50));
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            StopSpinning();
        }

        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            var visible = (bool) e.NewValue;
            if (visible)
            {
                StartDelay();
                return;
            }

            StopSpinning();
        }
    }
}
