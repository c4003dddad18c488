/*
 * Semi-transparent drag image drawn in an element's adorner layer. It paints a visual at its
 * natural size, optionally over a solid blue rectangle. UpdatePosition moves it so that the grab
 * offset stays under the given point. Add and Remove attach it to the layer and detach it, and do
 * nothing if there is no layer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;

namespace ScrumBoard.View
{
    class DragAdorner : Adorner
    {
        private Point _position;
        private Point _offset;
        private Size _size;
        private VisualBrush _brush;
        private bool _background;

        public DragAdorner(UIElement element, UIElement brush, Point offset, bool background) : base(element)
        {
            Opacity = 0.5;
            // Not hit-testable, so the drag image does not block hit tests on the elements beneath
            // it.
            IsHitTestVisible = false;
            _background = background;
            double deltaSize = background ? 0 : 5;
            _brush = new VisualBrush(brush);
            _brush.Stretch = Stretch.None;
            // Without a background, a 5-unit margin is added on every side: a 100x40 visual gives
            // a 110x50 rectangle and offset (10,10) becomes (15,15). With Stretch.None the visual
            // stays centred inside that margin.
            _size = new Size(brush.DesiredSize.Width + deltaSize * 2, brush.DesiredSize.Height + deltaSize * 2);
            _offset = offset;
            _offset.Offset(deltaSize, deltaSize);
        }

        public void Add()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (layer != null)
            {
                layer.Add(this);
            }
        }

        public void Remove()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (layer != null)
            {
                layer.Remove(this);
            }
        }

        public void UpdatePosition(Point position)
        {
            _position = position;
            _position.Offset(-_offset.X, -_offset.Y);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (_background)
            {
                drawingContext.DrawRectangle(Brushes.MediumBlue, new Pen(null, 0), new Rect(_position, _size));
            }
            drawingContext.DrawRectangle(_brush, new Pen(null, 0), new Rect(_position, _size));
        }
    }
}
