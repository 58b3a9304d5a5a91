/*
 * ListView that scrolls the selected item into view whenever its selection changes, whether the
 * user or code changed it.
 */
using System.Windows.Controls;

namespace ValidationForm.Components
{
    class ListViewScroll : ListView
    {
        public ListViewScroll()
        {
            SelectionChanged += ListViewScroll_SelectionChanged;
        }

        private void ListViewScroll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ScrollIntoView(SelectedItem);
        }
    }
}
