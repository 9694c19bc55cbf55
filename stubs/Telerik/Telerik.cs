// Stand-in for Telerik UI for WPF, which no package registry serves. It is not Telerik's library:
// it holds only the types and members the manager names, built plainly over WPF's own controls.
// RadGridView is a DataGrid whose GridViewDataColumns can filter rows by text (FilterText), typed
// into a text box under each column's header.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);
}

namespace Telerik.Windows.Data
{
    /// <summary>
    /// The rows a grid shows, after its filters.
    /// </summary>
    public class DataItemCollection : IEnumerable
    {
        private readonly ItemCollection _Items;

        public DataItemCollection(ItemCollection items)
        {
            _Items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return _Items.Cast<object>().ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// While notifications are suspended, filter changes do not refilter the grid.
    /// </summary>
    public class FilterDescriptorCollection
    {
        /// <summary>
        /// This collection holds no filter descriptors, unlike Telerik's, which holds the filters
        /// themselves. It only counts suspensions, and the filtering comes from each column's
        /// FilterText.
        /// </summary>
        private readonly Action _Refilter;
        private int _Suspended;

        public FilterDescriptorCollection(Action refilter)
        {
            _Refilter = refilter;
        }

        public void SuspendNotifications()
        {
            _Suspended++;
        }

        public void ResumeNotifications()
        {
            _Suspended--;
            Changed();
        }

        internal void Changed()
        {
            if (_Suspended == 0)
            {
                _Refilter();
            }
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewFilteredEventArgs : EventArgs
    {
    }
}

namespace Telerik.Windows.Controls
{
    [ContentProperty("Columns")]
    public class RadGridView : DataGrid
    {
        public RadGridView()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            FilterDescriptors = new FilterDescriptorCollection(Refilter);
        }

        public FilterDescriptorCollection FilterDescriptors { get; }

        public new DataItemCollection Items
        {
            get { return new DataItemCollection(base.Items); }
        }

        public event EventHandler<GridViewFilteredEventArgs> Filtered;

        private void Refilter()
        {
            var filters = Columns.OfType<GridViewColumn>().Where(c => !string.IsNullOrEmpty(c.FilterText)).ToList();
            // A row shows only if, in each column with a FilterText, the text of its bound value
            // contains that text, ignoring case. Telerik's filters also offer other operators.
            base.Items.Filter = filters.Count == 0 ? (Predicate<object>)null : item => filters.All(c => c.Accepts(item));
            Filtered?.Invoke(this, new GridViewFilteredEventArgs());
        }

        internal void FilterChanged()
        {
            FilterDescriptors.Changed();
        }
    }

    public class GridViewColumn : DataGridTextColumn
    {
        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register(
            "FilterText", typeof(string), typeof(GridViewColumn),
            new PropertyMetadata((column, e) => (((GridViewColumn)column).DataGridOwner as RadGridView)?.FilterChanged()));

        /// <summary>
        /// The header shows its text above a text box that sets FilterText.
        /// </summary>
        public GridViewColumn()
        {
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new Binding());
            var filter = new FrameworkElementFactory(typeof(TextBox));
            filter.SetBinding(TextBox.TextProperty, new Binding("FilterText") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var header = new FrameworkElementFactory(typeof(StackPanel));
            header.AppendChild(title);
            header.AppendChild(filter);
            HeaderTemplate = new DataTemplate { VisualTree = header };
        }

        /// <summary>
        /// Rows whose value in this column does not contain the text are hidden.
        /// </summary>
        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }

        public void ClearFilters()
        {
            FilterText = null;
        }

        internal bool Accepts(object item)
        {
            var path = (Binding as Binding)?.Path?.Path;
            var value = path == null ? item : path.Split('.').Aggregate(item,
                (o, name) => o == null ? null : TypeDescriptor.GetProperties(o)[name]?.GetValue(o));
            return value != null && value.ToString().IndexOf(FilterText, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        /// <summary>
        /// A bool column shows an editable check box.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var path = (Binding as Binding)?.Path?.Path;
            if (path == null || dataItem == null || TypeDescriptor.GetProperties(dataItem)[path]?.PropertyType != typeof(bool))
            {
                return base.GenerateElement(cell, dataItem);
            }

            var box = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return box;
        }

        public BindingBase DataMemberBinding
        {
            get { return Binding; }
            set { Binding = value; }
        }
    }

    public class RadMenuItem : MenuItem
    {
        public static readonly RoutedEvent RadClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        public new event RadRoutedEventHandler Click
        {
            add { AddHandler(RadClickEvent, value); }
            remove { RemoveHandler(RadClickEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(RadClickEvent, this));
        }
    }
}
