using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Alvefen.MferViewer.Forms.Component
{
    /// <summary>
    /// BindingList that sorts its own items when a column header is clicked, so an index into the
    /// list stays the row that is shown.
    /// </summary>
    class SortableBindingList<T> : BindingList<T>
    {
        bool _sorted;
        PropertyDescriptor _prop;
        ListSortDirection _direction;

        protected override bool SupportsSortingCore { get { return true; } }
        protected override bool IsSortedCore { get { return _sorted; } }
        protected override PropertyDescriptor SortPropertyCore { get { return _prop; } }
        protected override ListSortDirection SortDirectionCore { get { return _direction; } }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var items = (List<T>)Items;
            int sign = direction == ListSortDirection.Ascending ? 1 : -1;
            items.Sort((a, b) => sign * Comparer.Default.Compare(prop.GetValue(a), prop.GetValue(b)));
            _prop = prop;
            _direction = direction;
            _sorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            _sorted = false;
        }
    }
}
