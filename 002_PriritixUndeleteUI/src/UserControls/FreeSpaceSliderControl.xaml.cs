/*
 * Lets the user drag a polygon thumb along a free-space bar to set the recovery bin's maximum
 * percent of free space. SliderMouseDown starts a drag, MouseMove turns the pointer's x position
 * into a percent from 0 to 100 written to ActiveRecoveryBinMaximumPercent, and a mouse-up or
 * leaving the canvas ends the drag. Thumb and label placement happens only in SetUIElements.
 * SetUIElements runs on load and whenever the DriveViewModel raises DiskSpaceUpdated or
 * ActiveMaxiumumPercentOfFreeSpaceUpdated, so during a drag the thumb moves only through those
 * events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Priritix.Undelete.UI.ViewModels;
using Priritix.Undelete.UI.Properties;


namespace Priritix.Undelete.UI.UserControls
{
    /// <summary>
    /// Interaction logic for FreeSpaceSliderControl.xaml
    /// </summary>
    public partial class FreeSpaceSliderControl
    {
        private bool _dragging;
        /// <summary>
        /// Pointer position relative to the thumb at mouse-down, which keeps the grab offset
        /// constant while dragging.
        /// </summary>
        private Point _clickV;
        private Shape _selectedShape;
        DriveViewModel _viewModel;
        
        public FreeSpaceSliderControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _viewModel = (DriveViewModel)DataContext;
            _viewModel.DiskSpaceUpdated += OnDiskSpaceUpdated;
            _viewModel.ActiveMaxiumumPercentOfFreeSpaceUpdated += OnDiskSpaceUpdated;
            OnDiskSpaceUpdated();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _viewModel.DiskSpaceUpdated -= OnDiskSpaceUpdated;
            _viewModel.ActiveMaxiumumPercentOfFreeSpaceUpdated -= OnDiskSpaceUpdated;
        }

        private void OnDiskSpaceUpdated()
        {
            SetUIElements();
        }

        private void DrawingCanvasMouseMove(object sender, MouseEventArgs  e)
        {           
            var thumb = _selectedShape as Polygon;
            if (!_dragging)
            {
                return;
            }
            if (thumb == null)
            {
                return;
            }

            var freeSpaceBarleftPlacement = Canvas.GetLeft(FreeSpaceContainer);
            freeSpaceBarleftPlacement = freeSpaceBarleftPlacement >= 0.0 ? freeSpaceBarleftPlacement : 0.0;
            var freeSpaceBarrightPlacement = freeSpaceBarleftPlacement
                                             + FreeSpaceRectangle.Width;
            var thumbleftPlacement = Canvas.GetLeft(thumb) + thumb.Width / 2.0;
            // Movement is ignored while the thumb's current centre lies outside the bar.
            if (thumbleftPlacement < freeSpaceBarleftPlacement ||
                thumbleftPlacement > freeSpaceBarrightPlacement)
            {
                return;
            }            

            // The target centre is the pointer x minus the grab offset plus half the thumb width;
            // it is then clamped to the bar's ends.
            var nextDropdownLeftPlacement = e.GetPosition(drawingCanvas).X
                                            - _clickV.X
                + thumb.Width
                                            / 2.0;
            nextDropdownLeftPlacement = nextDropdownLeftPlacement < freeSpaceBarleftPlacement
                                            ? freeSpaceBarleftPlacement
                                            : nextDropdownLeftPlacement > freeSpaceBarrightPlacement
                                                  ? freeSpaceBarrightPlacement
                                                  : nextDropdownLeftPlacement;
            var nextW = nextDropdownLeftPlacement - freeSpaceBarleftPlacement;
            // For example, a bar from 20 to 220 (width 200) and a target of 170 give nextW = 150
            // and 150/200*100 = 75 percent. The clamp keeps the value within 0 to 100 before the
            // UInt32 cast.
            _viewModel.ActiveRecoveryBinMaximumPercent = (UInt32)(Math.Round(nextW / (freeSpaceBarrightPlacement - freeSpaceBarleftPlacement) * 100));
        }

        private void SetUIElements()
        {
            labelPercent.Content = _viewModel.MaxiumumPercentOfFreeSpaceText;
            // A width under 30 falls back to 30, and so does an unset NaN width, because NaN >
            // 30.0 is false.
            var labelWidth = labelPercent.Width > 30.0
                             ? labelPercent.Width
                             : 30.0;
            var labelWidthPercentUsed = labelPercentUsed.Width > 30.0
                             ? labelPercentUsed.Width
                             : 30.0;
            double valuePerBit = FreeSpaceRectangle.Width/100.0;
            double leftPlacement = Canvas.GetLeft(labelPercentUsed);
            leftPlacement = leftPlacement >= 0.0 ? leftPlacement : 0.0;

            double freeSpaceleftPlacement = Canvas.GetLeft(FreeSpaceContainer);
            freeSpaceleftPlacement = freeSpaceleftPlacement >= 0.0 ? freeSpaceleftPlacement : 0.0;


            percentUsedLine.X1 = leftPlacement + (labelWidthPercentUsed /2);
            // Mirrors the percent as a width: 75 percent of a 200-wide bar gives 150.
            _viewModel.MaximumSpaceRectangleWidth = Convert.ToDouble(_viewModel.ActiveRecoveryBinMaximumPercent)/100 * FreeSpaceRectangle.Width ;
            // Thumb centre x is 2 per percent times 75, plus the bar's left edge of 20, which
            // gives 170; the thumb and the label are both centred on it.
            double placement = ((valuePerBit * _viewModel.ActiveRecoveryBinMaximumPercent) + freeSpaceleftPlacement);
         
            Canvas.SetLeft(Slider, placement - Slider.Width / 2);
            Canvas.SetLeft(labelPercent, placement - labelWidth / 2);
        }

        private void DrawingCanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            _dragging = false;      
        }

        private void SliderMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragging = true;
            _selectedShape = sender as Shape;          
            _clickV = e.GetPosition(_selectedShape);
        }

        private void DrawingCanvasIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {   
            // When the canvas is disabled the whole control is blurred and the canvas dimmed;
            // enabling it removes the blur.
            Effect = !(bool)e.NewValue ? new BlurEffect { Radius = 2.0 } : null;       
            drawingCanvas.Opacity = !(bool)e.NewValue ? 0.3 : 100.0;        
        }

        private void DrawingCanvasMouseLeave(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                // Applies the last pointer position before ending the drag, because the canvas
                // does not see a button release that happens outside it.
                DrawingCanvasMouseMove(sender, e);
                _dragging = false;
            }
        }  
    }
}
