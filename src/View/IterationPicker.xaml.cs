/*
 * A WPF control that copies the tree's selected item into the ActiveItem of its
 * IterationCollection data context, and whose HasBorder property hides or restores the inner combo
 * box's border.
 */
using System.Windows;
using System.Windows.Controls;
using ScrumBoard.ViewModel;

namespace ScrumBoard.View {

    public partial class IterationPicker : UserControl {

        public IterationPicker()
        {
            InitializeComponent();
        }

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }
        /// <summary>
        /// The default is true, so the callback first runs when HasBorder is set to false.
        /// </summary>
        public static readonly DependencyProperty HasBorderProperty = DependencyProperty.Register(
            "HasBorder", typeof(bool), typeof(IterationPicker), new FrameworkPropertyMetadata(true, HasBorderPropertyChanged));

        private static void HasBorderPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            IterationPicker control = (IterationPicker)sender;

            if (!(bool)args.NewValue)
            {
                control.comboBox.BorderThickness = new Thickness(0);
            }
            else
            {
                // Clearing the local value restores the thickness from the style or template
                // instead of fixing a number.
                control.comboBox.ClearValue(Control.BorderThicknessProperty);
            }
        }

        private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) 
        {
            TreeView tree = sender as TreeView;
            IterationCollection collection = DataContext as IterationCollection;

            // A selection that is not an IterationNodeItem sets ActiveItem to null, and the
            // DataContext must be an IterationCollection or this line throws.
            collection.ActiveItem = tree.SelectedItem as IterationNodeItem;
        }
    }

}
