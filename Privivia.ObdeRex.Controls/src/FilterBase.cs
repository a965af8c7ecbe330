using Privivia.ObdeRex.Controls.Annotations;
using Privivia.ObdeRex.Domain.Entities.Enums;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// This is a base for selectable filters that notifies bindings when the selection or the
    /// applied filter text changes.
    /// </summary>
    public class FilterBase : INotifyPropertyChanged
    {
        private bool _selected;
        private string _appliedFilterString;

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public bool Selected
        {
            get
            {
                return _selected;
            }

            set
            {
                // A notification is raised on every assignment, even when the value is unchanged.
                _selected = value;

                OnPropertyChanged("Selected");
            }
        }

        public string AppliedFilterString
        {
            get { return _appliedFilterString; }
            set
            {
                _appliedFilterString = value;
                OnPropertyChanged("AppliedFilterString");
            }
        }

        public FilterTypes FilterType { get; set; }


        /// <summary>
        /// CallerMemberName fills in the name when it is omitted, but the setters here pass it
        /// explicitly.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
