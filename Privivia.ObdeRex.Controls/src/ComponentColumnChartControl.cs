using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Controls;

public class ComponentColumnChartControl : UserControl, IComponentConnector
{
	public delegate void DataPointChangedDelegate(object dataContext);

	private int _bothColorCounter;

	private int _leftColorCounter;

	private int _rightColorCounter;

	private double _thresholdValue;

	private readonly SolidColorBrush[] _bothColors = new SolidColorBrush[5]
	{
		new SolidColorBrush(Color.FromRgb(83, 130, 51)),
		new SolidColorBrush(Color.FromRgb(98, 153, 62)),
		new SolidColorBrush(Color.FromRgb(112, 173, 71)),
		new SolidColorBrush(Color.FromRgb(161, 196, 144)),
		new SolidColorBrush(Color.FromRgb(195, 216, 187))
	};

	private readonly SolidColorBrush[] _leftColors = new SolidColorBrush[5]
	{
		new SolidColorBrush(Color.FromRgb(179, 93, 34)),
		new SolidColorBrush(Color.FromRgb(210, 110, 42)),
		new SolidColorBrush(Color.FromRgb(237, 125, 49)),
		new SolidColorBrush(Color.FromRgb(241, 167, 138)),
		new SolidColorBrush(Color.FromRgb(245, 199, 184))
	};

	private readonly SolidColorBrush[] _rightColors = new SolidColorBrush[5]
	{
		new SolidColorBrush(Color.FromRgb(49, 84, 147)),
		new SolidColorBrush(Color.FromRgb(59, 100, 173)),
		new SolidColorBrush(Color.FromRgb(68, 114, 196)),
		new SolidColorBrush(Color.FromRgb(143, 162, 212)),
		new SolidColorBrush(Color.FromRgb(186, 196, 226))
	};

	internal TextBlock title;

	internal StackPanel series;

	internal Border ThresholdLevel;

	private bool _contentLoaded;

	public string Title
	{
		get
		{
			return title.Text;
		}
		set
		{
			title.Text = value;
		}
	}

	public double ThresholdValue
	{
		get
		{
			return _thresholdValue;
		}
		set
		{
			double thresholdValue = _thresholdValue;
			_thresholdValue = value;
			SetThresholdValue(thresholdValue);
		}
	}

	public int PercentOfThreshold { get; set; }

	public double MaxYValue { get; set; }

	public event DataPointChangedDelegate DataPointRemoved;

	public event DataPointChangedDelegate DataPointSelected;

	public ComponentColumnChartControl()
	{
		InitializeComponent();
		Reset();
		if (series.Parent is ScrollViewer viewer)
		{
			viewer.SizeChanged += delegate(object s, SizeChangedEventArgs e)
			{
				if (!(e.PreviousSize.Height <= 0.0))
				{
					foreach (Border item in series.Children.OfType<Border>())
					{
						Border border = item;
						border.Height = (double)border.DataContext * (e.NewSize.Height - 10.0) / MaxYValue;
						item.Width = (viewer.ActualWidth - 10.0 - viewer.Margin.Left - viewer.Margin.Right) / (double)series.Children.Count;
					}
				}
			};
		}
		ThresholdLevel.Visibility = ((ThresholdValue == 0.0) ? Visibility.Collapsed : Visibility.Visible);
	}

	public void Reset()
	{
		base.Dispatcher.BeginInvoke((Action)delegate
		{
			series.Children.Clear();
			_bothColorCounter = 0;
			_leftColorCounter = 0;
			_rightColorCounter = 0;
			MaxYValue = 0.0;
		});
	}

	public void Delete(object sender, MouseButtonEventArgs e)
	{
		UIElement obj = (UIElement)series.Children[0];
		this.DataPointRemoved(obj);
	}

	public void HideTitle()
	{
		title.Visibility = Visibility.Collapsed;
	}

	public void ShowTitle()
	{
		title.Visibility = Visibility.Visible;
	}

	public void SetValue(TestSide side, double value)
	{
		base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
		{
			if (!(series.Parent is ScrollViewer scrollViewer))
			{
				return;
			}
			value = Math.Abs(value);
			if (MaxYValue < value)
			{
				MaxYValue = value;
				UpdateSeries();
				double num = ThresholdValue * (scrollViewer.ActualHeight - 10.0) / MaxYValue;
				ThresholdLevel.Margin = new Thickness(0.0, 0.0, 0.0, num + 15.0);
			}
			double num2 = ((!(scrollViewer.ActualHeight <= 0.0)) ? (value * (scrollViewer.ActualHeight - 10.0) / MaxYValue) : value);
			double num3 = ((!(scrollViewer.ActualWidth <= 0.0)) ? ((scrollViewer.ActualWidth - 10.0 - scrollViewer.Margin.Left - scrollViewer.Margin.Right) / (double)(series.Children.Count + 1)) : 20.0);
			Grid child = new Grid();
			Border border = new Border
			{
				Child = child,
				DataContext = value,
				Height = num2,
				Margin = new Thickness(0.0, 0.0, 2.0, 0.0),
				ToolTip = string.Format("{0} ({1})", side, Math.Round(value, 1).ToString(CultureInfo.InvariantCulture)),
				VerticalAlignment = VerticalAlignment.Bottom,
				Width = num3,
				Tag = series.Children.Count - 1
			};
			switch (side)
			{
			case TestSide.Both:
				border.Background = _bothColors[_bothColorCounter++];
				if (_bothColorCounter > 4)
				{
					_bothColorCounter = 0;
				}
				break;
			case TestSide.Left:
				border.Background = _leftColors[_leftColorCounter++];
				if (_leftColorCounter > 4)
				{
					_leftColorCounter = 0;
				}
				break;
			case TestSide.Right:
				border.Background = _rightColors[_rightColorCounter++];
				if (_rightColorCounter > 4)
				{
					_rightColorCounter = 0;
				}
				break;
			}
			series.Children.Add(border);
			foreach (Border item in series.Children.OfType<Border>())
			{
				item.Width = num3;
			}
		});
	}

	public void SetValue(ITestBase test, double value)
	{
		SetValue(test.TestSide, value);
	}

	public void SetThresholdValue(double oldValue)
	{
		if (base.Dispatcher.CheckAccess())
		{
			if (!(series.Parent is ScrollViewer scrollViewer))
			{
				return;
			}
			if (scrollViewer.ActualHeight == 0.0)
			{
				double actualHeight = scrollViewer.ActualHeight;
				ThresholdLevel.Margin = new Thickness(0.0, 0.0, 0.0, actualHeight + 15.0);
			}
			else
			{
				if (ThresholdValue > MaxYValue)
				{
					MaxYValue = ThresholdValue;
					UpdateSeries();
				}
				double num = 0.0;
				if (series.Children.OfType<Border>().Any())
				{
					num = series.Children.OfType<Border>().Max((Border t) => (double)t.DataContext);
				}
				if (ThresholdValue < oldValue)
				{
					if (ThresholdValue < num)
					{
						MaxYValue = num;
					}
					else
					{
						MaxYValue = ThresholdValue;
					}
					UpdateSeries();
				}
				if (MaxYValue > 0.0)
				{
					double num2 = ThresholdValue * (scrollViewer.ActualHeight - 10.0) / MaxYValue;
					if (num2 + 15.0 > scrollViewer.ActualHeight)
					{
						num2 = scrollViewer.ActualHeight - 15.0;
					}
					ThresholdLevel.Margin = new Thickness(0.0, 0.0, 0.0, num2 + 15.0);
				}
			}
			ThresholdLevel.Visibility = ((ThresholdValue == 0.0) ? Visibility.Collapsed : Visibility.Visible);
		}
		else
		{
			base.Dispatcher.BeginInvoke((Action)delegate
			{
				SetThresholdValue(oldValue);
			});
		}
	}

	public void RemoveValue(int index)
	{
		if (series.Children[index] == null)
		{
			IoC.Get<ILogger>().InfoFormat("Oops I did it again!!!");
		}
		double num = Convert.ToDouble((series.Children[index] as Border).DataContext);
		if (!(series.Parent is ScrollViewer scrollViewer))
		{
			return;
		}
		series.Children.RemoveAt(index);
		if (MaxYValue == num)
		{
			double num2 = 0.0;
			foreach (Border item in series.Children.OfType<Border>())
			{
				double num3 = Convert.ToDouble(item.DataContext);
				if (num3 >= num2)
				{
					num2 = num3;
				}
			}
			MaxYValue = Math.Max(num2, ThresholdValue);
		}
		if (!(scrollViewer.ActualHeight > 0.0) || !(scrollViewer.ActualWidth > 0.0))
		{
			return;
		}
		foreach (Border item2 in series.Children.OfType<Border>())
		{
			item2.Height = (double)item2.DataContext * (scrollViewer.ActualHeight - 10.0) / MaxYValue;
			item2.Width = (scrollViewer.ActualWidth - 10.0 - scrollViewer.Margin.Left - scrollViewer.Margin.Right) / (double)series.Children.Count;
		}
		SetThresholdValue(ThresholdValue);
	}

	private void UpdateSeries()
	{
		if (!(series.Parent is ScrollViewer viewer))
		{
			return;
		}
		foreach (Border item in from child in series.Children.OfType<Border>()
			where viewer.ActualHeight > 10.0
			select child)
		{
			item.Height = (double)item.DataContext * (viewer.ActualHeight - 10.0) / MaxYValue;
			item.Width = (viewer.ActualWidth - 10.0 - viewer.Margin.Left - viewer.Margin.Right) / (double)series.Children.Count;
		}
	}

	private void ComponentColumnChartControl_OnLoaded(object sender, RoutedEventArgs e)
	{
		ScrollViewer scrollViewer = series.Parent as ScrollViewer;
		if (scrollViewer.ActualHeight > 0.0 && scrollViewer.ActualWidth > 0.0)
		{
			foreach (Border item in series.Children.OfType<Border>())
			{
				item.Height = (double)item.DataContext * (scrollViewer.ActualHeight - 10.0) / MaxYValue;
				item.Width = (scrollViewer.ActualWidth - 10.0 - scrollViewer.Margin.Left - scrollViewer.Margin.Right) / (double)series.Children.Count;
			}
		}
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public void InitializeComponent()
	{
		if (!_contentLoaded)
		{
			_contentLoaded = true;
			Uri resourceLocater = new Uri("/Privivia.ObdeRex.Controls;component/charts/componentcolumnchartcontrol.xaml", UriKind.Relative);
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
			((ComponentColumnChartControl)target).Loaded += ComponentColumnChartControl_OnLoaded;
			break;
		case 2:
			title = (TextBlock)target;
			break;
		case 3:
			series = (StackPanel)target;
			break;
		case 4:
			ThresholdLevel = (Border)target;
			break;
		default:
			_contentLoaded = true;
			break;
		}
	}
}
