/*
 * Shows an iteration's burndown in its own window: loading asks the iteration for data, and the
 * iteration's events drive a wait state and redraws. RefreshChart rebuilds the canvas from scratch
 * each time, drawing a grid scaled to the largest value, one dated column per entry, the actual
 * line up to today, and a straight ideal line.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Globalization;

using ScrumBoard.ViewModel;
using ScrumBoard.View.Effects;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for BurndownChart.xaml
    /// </summary>
    public partial class BurndownChart : Window
    {
        private IterationNodeItem _iteration = null;

        /// <summary>
        /// Subscribes to the iteration's events before any data is requested, and sets DataContext
        /// before InitializeComponent so the markup's bindings see the iteration from the start.
        /// </summary>
        internal BurndownChart(IterationNodeItem iteration)
        {
            _iteration = iteration;
            _iteration.OperationStarted += new Action(OnLongOperationStarted);
            _iteration.OperationStopped += new Action(OnLongOperationStopped);
            _iteration.BurndownChanged += new Action(RefreshChart);

            DataContext = _iteration;
            InitializeComponent();
            this.Title = "Burndown Chart: " + _iteration.Name;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Without both dates there is nothing to chart, so no request is made and the canvas
            // stays empty.
            if (_iteration.Start.HasValue && _iteration.End.HasValue)
            {
                _iteration.RequestBurndownData();
            }
        }

        /// <summary>
        /// Shows a wait cursor and a placeholder label while data loads; setting IsHitTestVisible
        /// to false also serves as the busy flag that OnPreviewKeyDown checks.
        /// </summary>
        private void OnLongOperationStarted()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.IsHitTestVisible = false;
            this.chartCanvas.Children.Clear();
            Label label = new Label();
            label.Content = "Generating Burndown Chart...";
            label.FontSize = 20;
            this.chartCanvas.Children.Add(label);
        }

        private void OnLongOperationStopped()
        {
            Mouse.OverrideCursor = null;
            this.IsHitTestVisible = true;
        }

        /// <summary>
        /// The iteration outlives the window, so a closed window no longer starts a wait or
        /// redraws. OperationStopped stays attached: a load still running at close must end the
        /// wait here, not in the main window's global handler, which has no wait window open.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _iteration.OperationStarted -= OnLongOperationStarted;
            _iteration.BurndownChanged -= RefreshChart;
            base.OnClosed(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Swallows keystrokes while loading, because turning off hit testing blocks the mouse
            // but not the keyboard.
            if (this.IsHitTestVisible)
                base.OnPreviewKeyDown(e); 
            else
                e.Handled = true;
        }

        private void RefreshChart()
        {
            // Missing data or dates leave the current canvas untouched, including any placeholder
            // label.
            if ((_iteration.BurndownData == null) ||
                (_iteration.BurndownData.Length == 0) ||
                !_iteration.Start.HasValue ||
                !_iteration.End.HasValue)
            {
                return;
            }

            chartCanvas.Children.Clear();
            // Below 70 by 50 pixels the chart area would get a negative size, which the Rect
            // constructor rejects, so the cleared canvas is left empty.
            if (this.chartCanvas.ActualWidth < 70 || this.chartCanvas.ActualHeight < 50)
            {
                return;
            }

            // Margins: 50 pixels on the left for load labels, 10 on top, 20 on the right, and 40
            // at the bottom for the rotated date labels.
            Rect chartArea = new Rect(50, 10, this.chartCanvas.ActualWidth - 70, this.chartCanvas.ActualHeight - 50);

            Border border = new Border();
            Canvas.SetLeft(border, chartArea.Left);
            Canvas.SetTop(border, chartArea.Top);
            border.Width = chartArea.Width;
            border.Height = chartArea.Height;
            border.BorderThickness= new Thickness(1);
            border.BorderBrush = Brushes.Gray;
            border.Background = Brushes.White;
            chartCanvas.Children.Add(border);

            Brush gridBrush = Brushes.Gray;
            Brush todayBrush = Brushes.Red;

            double gridLineThickness = 0.5;
            DoubleCollection dashCollection = new DoubleCollection(new double[] { 4, 2 });

            CultureInfo englishCulture = System.Globalization.CultureInfo.GetCultureInfo("en");
            
            // operate with the chart data to draw the horizontal grid
            float maxLoad = _iteration.BurndownData.Max(d => d.Item2);
            // Grid step in load units, always a multiple of 10: with maxLoad 40 and a
            // 300-pixel-high area, ceil(60 / 300) * 10 = 10.
            float loadStep = (float)Math.Ceiling((maxLoad * 1.5f) / chartArea.Height) * 10;
            // Uses the same scale as the data line: 300 / (40 / 10) = 75 pixels per step, so the
            // labels 0 to 40 line up with the plotted values.
            double verticalPixelsPerStep = chartArea.Height / (maxLoad / loadStep);
            // Spreads the entries evenly, so the first sits on the left edge and the last on the
            // right edge.
            double pixelsPerDataIndex = (chartArea.Width / (_iteration.BurndownData.Length - 1));

            // draw horizontal grid
            float loadGrid = 0;
            // Walks upward from the bottom edge; the Top - 1 bound keeps a line that lands exactly
            // on the top edge, as at 310, 235, 160, 85 and 10 with Top at 10.
            for (double y = chartArea.Bottom; y > chartArea.Top - 1; y -= verticalPixelsPerStep)
            {
                Line horGrid = new Line();
                horGrid.Stroke = gridBrush;
                horGrid.StrokeThickness = gridLineThickness;
                horGrid.StrokeDashArray = dashCollection;
                horGrid.X1 = chartArea.Left;
                horGrid.Y1 = y;
                horGrid.X2 = chartArea.Right;
                horGrid.Y2 = y;
                this.chartCanvas.Children.Add(horGrid);

                TextBlock loadlabel = new TextBlock();
                Canvas.SetLeft(loadlabel, chartArea.Left - 45);
                Canvas.SetTop(loadlabel, y - 10);
                loadlabel.Text = loadGrid.ToString("F1");
                loadlabel.Width = 40;
                loadlabel.TextAlignment = TextAlignment.Right;
                this.chartCanvas.Children.Add(loadlabel);

                loadGrid += loadStep;
            }

            // draw vertical grid
            double currentX = chartArea.Left;
            foreach (DateTime date in _iteration.BurndownData.Select(item => item.Item1))
            {
                bool isToday = (date.Date == DateTime.Today.Date);

                Line vertGrid = new Line();
                vertGrid.Stroke = isToday ? todayBrush : gridBrush;
                vertGrid.StrokeThickness = gridLineThickness;
                vertGrid.StrokeDashArray = dashCollection;
                vertGrid.X1 = currentX;
                vertGrid.Y1 = chartArea.Top;
                vertGrid.X2 = currentX;
                vertGrid.Y2 = chartArea.Bottom;

                this.chartCanvas.Children.Add(vertGrid);

                TextBlock datelabel = new TextBlock();
                Canvas.SetTop(datelabel, chartArea.Bottom + 25);
                Canvas.SetLeft(datelabel, currentX - 15);
                datelabel.RenderTransform = new RotateTransform(-45);
                // A fixed English culture keeps month names such as "Mar" the same whatever the
                // user's locale; today's column and label are drawn in red.
                datelabel.Text = isToday ? "Today" : date.Date.ToString("d MMM", englishCulture);
                if (isToday)
                    datelabel.Foreground = todayBrush;
                this.chartCanvas.Children.Add(datelabel);

                currentX += pixelsPerDataIndex;
            }

            // Scales so the largest value reaches the top edge: in the example that is 7.5 pixels
            // per unit, so a value of 20 plots 150 pixels above the bottom.
            double pixelsPerLoadUnitY = chartArea.Height / maxLoad;
            double pixelsPerDataIndexX = 0;

            Polyline burndownLine = new Polyline();
            burndownLine.Stroke = Brushes.Black;
            burndownLine.StrokeThickness = 4;
            PointCollection ps = new PointCollection();

            // add points to fill the area under the burndown line    
            ps.Add(new Point(chartArea.Right, chartArea.Bottom));
            ps.Add(new Point(chartArea.Left, chartArea.Top));
            ps.Add(new Point(chartArea.Left - 10, chartArea.Top));

            // now add all the known data
            foreach (var item in _iteration.BurndownData)
            {
                // Stops at the first entry dated after today, so the actual line ends at today
                // while the grid still shows the later dates.
                if (item.Item1.Date > DateTime.Today.Date)
                {
                    break;
                }
                Point p = new Point(chartArea.Left + pixelsPerDataIndexX,
                                    chartArea.Bottom - item.Item2 * pixelsPerLoadUnitY);
                ps.Add(p);
                pixelsPerDataIndexX += pixelsPerDataIndex;
            }

            burndownLine.Points = ps;
            burndownLine.Effect = new BurndownChartEffect();
            burndownLine.Clip = new RectangleGeometry(chartArea);
            chartCanvas.Children.Add(burndownLine);

            // Ideal burndown: a straight dashed white line from the top-left corner to the
            // bottom-right corner, independent of the data.
            Line idealBurndownLine = new Line();
            idealBurndownLine.Stroke = Brushes.White;
            idealBurndownLine.StrokeThickness = 3;
            idealBurndownLine.StrokeDashArray = new DoubleCollection(new double[] { 2, 2 });
            idealBurndownLine.X1 = chartArea.Left;
            idealBurndownLine.Y1 = chartArea.Top;
            idealBurndownLine.X2 = chartArea.Right;
            idealBurndownLine.Y2 = chartArea.Bottom;
            idealBurndownLine.Clip = new RectangleGeometry(chartArea);
            chartCanvas.Children.Add(idealBurndownLine);
        }

        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Positions depend on the canvas's actual size, so each resize rebuilds the whole
            // chart.
            RefreshChart();
        }
    }
}
