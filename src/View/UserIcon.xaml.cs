/*
 * Gives a user icon a solid fill picked by integer index from the predefined WPF named colors.
 * Setting ColorIndex runs the change callback, which replaces Fill, and a negative index restores
 * white.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;

namespace ScrumBoard.View
{
    /// <summary>
    /// Interaction logic for UserIcon.xaml
    /// </summary>
    public partial class UserIcon : UserControl
    {
        /// <summary>
        /// Holds every public property value of Colors, so each entry is a Color the index can
        /// pick.
        /// </summary>
        private static readonly object[] _colors = typeof(Colors).GetProperties().Select(p => p.GetValue(p, null)).ToArray();
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(UserIcon), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White)));
        /// <summary>
        /// The default of -1 leaves the white fill, which matches Fill's own default.
        /// </summary>
        public static readonly DependencyProperty ColorIndexProperty = DependencyProperty.Register("ColorIndex", typeof(int), typeof(UserIcon), new FrameworkPropertyMetadata(-1, OnColorIndexPropertyChanged));

        public UserIcon()
        {
            this.InitializeComponent();
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public int ColorIndex
        {
            get { return (int)GetValue(ColorIndexProperty); }
            set { SetValue(ColorIndexProperty, value); }
        }

        private static void OnColorIndexPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UserIcon icon = (UserIcon)sender;
            int index = (int)e.NewValue;
            // A non-negative index wraps by modulo, so index 0 and index _colors.Length both pick
            // the first entry.
            if(index >= 0)
                icon.Fill = new SolidColorBrush((Color)_colors.GetValue(index % _colors.Length));
            else
                icon.Fill = new SolidColorBrush(Colors.White);
        }
    }
}
