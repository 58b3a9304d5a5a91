/*
 * Wraps an item together with display text and a tick state. Every set of Text or Checked raises
 * PropertyChanged, even when the value is unchanged, so a list watching its items can react to
 * each tick.
 */
using System.ComponentModel;

namespace ValidationForm
{
    class CheckedItem<T> : INotifyPropertyChanged
    {
        string _text;
        bool _checked;

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
            }
        }

        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Checked"));
            }
        }

        /// <summary>
        /// Setting this raises no notification, unlike Text and Checked.
        /// </summary>
        public T WrappedItem { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
