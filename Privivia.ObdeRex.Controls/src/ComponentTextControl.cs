using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Privivia.ObdeRex.Controls;

public class ComponentTextControl : UserControl, IComponentConnector
{
	public class ListItem : INotifyPropertyChanged
	{
		private string _title;

		private string _subTitle;

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs("Title"));
				}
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
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs("SubTitle"));
				}
			}
		}

		public bool Live => true;

		public event PropertyChangedEventHandler PropertyChanged;
	}

	internal ListView TestInformationListView;

	private bool _contentLoaded;

	public ObservableCollection<ListItem> ListItemCollection { get; set; }

	public ComponentTextControl()
	{
		InitializeComponent();
		ListItemCollection = new ObservableCollection<ListItem>();
		TestInformationListView.ItemsSource = ListItemCollection;
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public void InitializeComponent()
	{
		if (!_contentLoaded)
		{
			_contentLoaded = true;
			Uri resourceLocater = new Uri("/Privivia.ObdeRex.Controls;component/charts/componenttextcontrol.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocater);
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	void IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			TestInformationListView = (ListView)target;
			break;
		default:
			_contentLoaded = true;
			break;
		}
	}
}
