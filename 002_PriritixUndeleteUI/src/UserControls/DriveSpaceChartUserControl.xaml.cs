/*
 * Draws a horizontal disk-usage bar on a canvas. A gradient fill shows the used space, a
 * recovery-bin marker rectangle sits after the used portion, and three colored leader lines join
 * the used, recovery-bin and free-space label panels to the bar's bottom edge. Every redraw goes
 * through OnDiskSpaceUpdated, which reads geometry from the XAML elements and percentages from the
 * DriveViewModel taken from DataContext on load. Redraws happen once on load and again at each
 * progress step of emptying the recovery bin. The view model events are removed on unload, so the
 * handlers assume Loaded ran first.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.UserControls
{
    /// <summary>
    /// Interaction logic for DriveSpaceChartUserControl.xaml
    /// </summary>
    public partial class DriveSpaceChartUserControl
    {
        private Line _line1;
        private Line _line2;
        private Line _line3;
        private DriveViewModel _viewModel;

        public DriveSpaceChartUserControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _viewModel = (DriveViewModel)DataContext;
            _viewModel.EmptyRecoveryBinInProgress += this.OnEmptyRecoveryBinProgress;
            _viewModel.EmptyRecoveryBinInProgressChange += this.OnEmptyRecoveryBinProgressChanged;
            OnDiskSpaceUpdated();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _viewModel.EmptyRecoveryBinInProgress -= this.OnEmptyRecoveryBinProgress;
            _viewModel.EmptyRecoveryBinInProgressChange -= this.OnEmptyRecoveryBinProgressChanged;
        }

        /// <summary>
        /// Only clears the percent label; unlike the progress-change handler below, it does not
        /// redraw the chart.
        /// </summary>
        private void OnEmptyRecoveryBinProgress()
        {
            this.EmptyRecoveryBinLabel.Content = string.Empty;
        }  
                   
        /// <summary>
        /// At 100 the label is cleared instead of showing "100 %"; the chart is redrawn at every
        /// step, the last one included.
        /// </summary>
        private void OnEmptyRecoveryBinProgressChanged(int percent)
        {
            if (percent != 100)
            {                
                this.EmptyRecoveryBinLabel.Content = percent.ToString(CultureInfo.InvariantCulture) + " %";
                this.OnDiskSpaceUpdated();
            }
            else // 100%
            {            
                this.EmptyRecoveryBinLabel.Content = string.Empty;
                this.OnDiskSpaceUpdated();
            }
        }

        private void OnDiskSpaceUpdated()
        {
            UpdateLabels();

            // Positions are in canvas units: with a width of 400, a left edge of 10 and 25 percent
            // used, the used part ends at 400*25/100+10 = 110.
            double totalWidth = rectangleDiskSpace.Width;
            double diskSpaceLeftPlacement = Canvas.GetLeft(rectangleDiskSpace); 
            double diskSpaceUsedRightPlacement = ((totalWidth * _viewModel.PercentDiskSpaceUsed) / 100.00) + diskSpaceLeftPlacement; 
            // RecoveryBinDoublePercentOfTotalVolumeSize is multiplied by the width with no
            // division by 100, so it is taken as a fraction: 0.05 with a width of 400 adds 20,
            // which puts the bin's right edge at 130.
            double recoveryBinUsedRightPlacement = ((totalWidth * _viewModel.RecoveryBinDoublePercentOfTotalVolumeSize) + diskSpaceUsedRightPlacement);

            // Places the marker rectangle 4 units left of that right edge, at 126 in the example.
            Canvas.SetLeft(rectangleRecoveryBin, recoveryBinUsedRightPlacement - 4);

            double rectangleBottomPlacement = Canvas.GetTop(rectangleDiskSpace) + rectangleDiskSpace.Height;

            double stackPanelDiscSpaceLeftPlacement = Canvas.GetLeft(stackPanelDiskSpaceUsed);
            double stackPanelDiscSpaceTopPlacement = Canvas.GetTop(stackPanelDiskSpaceUsed);

            double stackPanelRecoveryBinLeftPlacement = Canvas.GetLeft(stackPanelRecoveryBin);
            double stackPanelRecoveryBinTopPlacement = Canvas.GetTop(stackPanelRecoveryBin);

            double stackPanelDiscFreeSpaceLeftPlacement = Canvas.GetLeft(stackPanelDiskFreeSpace);
            double stackPanelDiskFreeSpaceTopPlacement = Canvas.GetTop(stackPanelDiskFreeSpace);

            // Midpoint of the recovery-bin segment, where the orange line lands: 110 + (130-110)/2
            // = 120.
            double recoveryBinchartMarkerPosition = diskSpaceUsedRightPlacement + ((recoveryBinUsedRightPlacement - diskSpaceUsedRightPlacement)/2);

            // Each line is created once and reused; removing it before adding it again keeps a
            // single copy of the line on the canvas across redraws.
            if (_line1 == null)
                _line1 = new Line();

            _line1.Stroke = Brushes.CornflowerBlue;
            _line1.X1 = stackPanelDiscSpaceLeftPlacement + 20;
            _line1.Y1 = stackPanelDiscSpaceTopPlacement;
            _line1.X2 = diskSpaceLeftPlacement + 10;
            _line1.Y2 = rectangleBottomPlacement;
            _line1.StrokeThickness = 3;

            if (drawingCanvas.Children.Contains(_line1))
                drawingCanvas.Children.Remove(_line1);

            drawingCanvas.Children.Add(_line1);

            if (_line2 == null)
                _line2 = new Line();

            _line2.Stroke = Brushes.Orange;
            _line2.X1 = stackPanelRecoveryBinLeftPlacement + 10;
            _line2.Y1 = stackPanelRecoveryBinTopPlacement;

            // The midpoint is NaN when either percentage is NaN; X2 then keeps its previous value,
            // which is 0 on a new Line.
            if (!Double.IsNaN(recoveryBinchartMarkerPosition))
            _line2.X2 = recoveryBinchartMarkerPosition;

            _line2.Y2 = rectangleBottomPlacement;
            _line2.StrokeThickness = 3;           

            if (drawingCanvas.Children.Contains(_line2))
                drawingCanvas.Children.Remove(_line2);

            drawingCanvas.Children.Add(_line2);
            // A ZIndex of -1000 draws the orange line behind the canvas children that have the
            // default ZIndex of 0.
            _line2.SetValue(Panel.ZIndexProperty, -1000);

            if (_line3 == null)
                _line3 = new Line();

            _line3.Stroke = Brushes.DarkGray;
            _line3.X1 = stackPanelDiscFreeSpaceLeftPlacement + 65;
            _line3.Y1 = stackPanelDiskFreeSpaceTopPlacement;
            // The free-space line always lands 40 units inside the bar's right end, whatever the
            // percentages are.
            _line3.X2 = (diskSpaceLeftPlacement + totalWidth) - 40;
            _line3.Y2 = rectangleBottomPlacement;
            _line3.StrokeThickness = 3;

            if (drawingCanvas.Children.Contains(_line3))
                drawingCanvas.Children.Remove(_line3);

            drawingCanvas.Children.Add(_line3);

            // Both points have y = 1 and x runs from 0 to 1, so the gradient runs horizontally
            // across the bar.
            var diskSpaceGradient = new LinearGradientBrush()
            {
                StartPoint = new Point(0.0, 1),
                EndPoint = new Point(1.0, 1.0)
            };

            diskSpaceGradient.GradientStops.Add(new GradientStop(Color.FromArgb(255, 17, 203, 241), 0.0));
            // Two stops at the same offset make a hard edge, with color up to the used fraction
            // and transparency after it; at 25 percent the edge falls at 0.25.
            diskSpaceGradient.GradientStops.Add(new GradientStop(Color.FromArgb(255, 165, 203, 241), _viewModel.PercentDiskSpaceUsed / 100.0));
            diskSpaceGradient.GradientStops.Add(new GradientStop(Colors.Transparent, _viewModel.PercentDiskSpaceUsed / 100.0));

            rectangleDiskSpace.Fill = Brushes.White;
            rectangleRecoveryBinUsed.Fill = Brushes.White;
            rectangleDiskSpace.Fill = diskSpaceGradient;
        }

        private void UpdateLabels()
        {
            labelDiskSpaceUsed.Content = _viewModel.UsedSpaceText;
            labelDiskFreeSpace.Content = _viewModel.FreeSpaceText;
        }
    }
}
