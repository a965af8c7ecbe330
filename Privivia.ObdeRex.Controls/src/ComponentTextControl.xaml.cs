using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for ComponentTextControl.xaml
    /// </summary>
    public partial class ComponentTextControl
    {
        public ObservableCollection<ListItem> ListItemCollection { get; set; }
        public ComponentTextControl()
        {
            InitializeComponent();

            
            // The collection is bound once here. Adding or removing items updates the list, but
            // assigning a new collection through the setter leaves the list showing this one.
            ListItemCollection = new ObservableCollection<ListItem>();

            TestInformationListView.ItemsSource = ListItemCollection;
        }

            public class ListItem : INotifyPropertyChanged
        {
            private string _title;
            private string _subTitle;
            /// <summary>
            /// Every assignment raises PropertyChanged, even when the value is unchanged.
            /// </summary>
            public string Title
            {
                get
                {
                    return _title;
                }
                set
                {
                    _title = value;

                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Title"));
                }
            }
            public string SubTitle
            {
                get
                {
                    return _subTitle;
                }
                set
                {
                    _subTitle = value;

                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("SubTitle"));
                }
            }
            /// <summary>
            /// Always true, and it never raises change notification.
            /// </summary>
            public bool Live {
                get
                {
                    return true;
                }
            }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion
        }
    }
}
