// Stand-in for the viewer library's page list and its event arguments.
using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF
{
    /// <summary>The list of page items inside the viewer's template (part "PageList").</summary>
    public class C1ListViewer : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new C1ListViewerItem();
        }
    }

    /// <summary>Container of one page item; its template's root is a Border.</summary>
    public class C1ListViewerItem : ListBoxItem
    {
    }

    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; }
    }
}
