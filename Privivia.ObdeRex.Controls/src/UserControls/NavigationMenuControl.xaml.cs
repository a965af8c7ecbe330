/*
 * A WPF navigation toolbar whose buttons and menu items carry NavMenuTags values; clicking them
 * raises NavMenuButtonSelected with the pressed tag, so the hosting view decides what happens. The
 * section constructor first runs the parameterless one, which assigns tags, reads licensed
 * features from the Caliburn.Micro IoC container and subscribes to culture changes. It then hides
 * the items that do not apply to that section and sets the import/export caption. Test-selection
 * notifications enable or disable items based on selection count and license flags. Dispose must
 * be called to detach from the LocalizeDictionary singleton, whose event otherwise keeps this
 * control referenced.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Caliburn.Micro;
using Privivia.ObdeRex.Controls.Converters;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Services.Tools;
using Telerik.Windows;
using Telerik.Windows.Controls;
using WPFLocalizeExtension.Engine;

namespace Privivia.ObdeRex.Controls.UserControls
{
	/// <summary>
	/// Interaction logic for NavigationMenuControl.xaml
	/// </summary>
	public partial class NavigationMenuControl : IDisposable
	{
		/// <summary>
		/// Used only as a resource-key lookup: Convert is called with null target type, parameter
		/// and culture.
		/// </summary>
		private readonly TranslationConverter _translator = new TranslationConverter();
		/// <summary>
		/// Fixed at construction from the license, then combined with the selection count in
		/// OnTestSelectionChanged.
		/// </summary>
		private readonly bool _canCloudUpload;
		private readonly bool _canCsvExport;
		private string _importExportButtonText;
		/// <summary>
		/// Remembered so CulturePropertyChanged can rebuild the caption. A control built with the
		/// parameterless constructor keeps the default value 0, PeopleList.
		/// </summary>
		private AppSections _appSection;

		public enum AppSections
		{
			PeopleList = 0,
			TemplateList = 1,
			TemplatePeopleList = 2,
			PeopleTemplateList = 3
		}

		public NavigationMenuControl()
		{
			InitializeComponent();
            
			// The click handlers unbox Tag straight to NavMenuTags, so every element wired to them
			// needs a tag here. A null Tag would throw on the cast.
			ExportButton.Tag = NavMenuTags.Export;
			GraphsButton.Tag = NavMenuTags.Graphs;
			SendToSpreadsheetButton.Tag = NavMenuTags.Spreadsheet;

			FvGraphMenuItem.Tag = NavMenuTags.FvCurve;
			CloudUploadMenuItem.Tag = NavMenuTags.CloudUpload;
			CsvExportMenuItem.Tag = NavMenuTags.CsvExport;
			PeopleCloudDownloadMenuItem.Tag = NavMenuTags.DownloadPeopleForTest;
			ImportTestsMenuItem.Tag = NavMenuTags.ImportPreTestsCloud;
			ExportTestsMenuItem.Tag = NavMenuTags.ExportPreTestsCloud;
			ImportExportPeopleMenuItem.Tag = NavMenuTags.ExportPeopleFromList;
			ExportTestDefMenuItem.Tag = NavMenuTags.ExportTestDefCloud;
			
			// Cloud + CSV
			_canCloudUpload = false;
			// The license checker is resolved from the container here and again below; HasFlag
			// tests one bit of the Features flags value.
			if (IoC.Get<ILicenseChecker>().Features.HasFlag(AppFeatures.Cloud))
			{
				_canCloudUpload = true;
			}

			// Raw Data for CSV export
			if (IoC.Get<ILicenseChecker>().Features.HasFlag(AppFeatures.RawData))
			{
				// Without the RawData feature this stays at its default, false.
				_canCsvExport = true;
			}

			// The singleton's event holds a reference to this control until Dispose removes the
			// handler.
			LocalizeDictionary.Instance.PropertyChanged += CulturePropertyChanged;
		}

		public NavigationMenuControl(AppSections section) : this()
		{
			// This default caption remains only for TemplatePeopleList, the one case that does not
			// replace it.
			var importExportButtonText = _translator.Convert("ImportExport", null, null, null) as string;
			_appSection = section;

			// Items are only ever hidden here. Anything a case does not mention keeps the
			// visibility it has in the XAML.
			switch (section)
			{
				case AppSections.PeopleList:
					ChangeButtonVisibility(NavMenuControlButtons.GraphsButton, false);
					ChangeButtonVisibility(NavMenuControlButtons.SpreadsheetButton, false);
					ChangeMenuItemVisibility(NavMenuControlItems.PeopleCloudItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.CsvExportItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.FvItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ExportTestsItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.CloudUploadItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ImportTestsItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ExportTestDefItem, false);
					// Set directly because this item does not depend on test selection, unlike the
					// test items handled in OnTestSelectionChanged.
					ImportExportPeopleMenuItem.IsEnabled = true;
					PeopleCloudDownloadMenuItem.IsEnabled = false;
					importExportButtonText = _translator.Convert("ImportExportPeople", null, null, null) as string;
					break;
				case AppSections.TemplateList:
					ChangeButtonVisibility(NavMenuControlButtons.GraphsButton, false);
					ChangeButtonVisibility(NavMenuControlButtons.SpreadsheetButton, false);
					ChangeMenuItemVisibility(NavMenuControlItems.PeopleCloudItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ExportPeopleItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.CsvExportItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.FvItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ExportTestsItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.CloudUploadItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ExportTestDefItem, false);
					ImportTestsMenuItem.IsEnabled = true;
					importExportButtonText = _translator.Convert("ImportExportTests", null, null, null) as string;
					break;
				case AppSections.TemplatePeopleList:
					ChangeMenuItemVisibility(NavMenuControlItems.ExportPeopleItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.PeopleCloudItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ImportTestsItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ExportTestDefItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.CloudUploadItem, false);
					// Keeps the generic ImportExport caption, matching the default branch in
					// CulturePropertyChanged.
					break;
				case AppSections.PeopleTemplateList:
					ChangeMenuItemVisibility(NavMenuControlItems.ExportPeopleItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.PeopleCloudItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ImportTestsItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.ExportTestDefItem, false);
					ChangeMenuItemVisibility(NavMenuControlItems.CloudUploadItem, false);
					importExportButtonText = _translator.Convert("ImportExportTests", null, null, null) as string;
					break;
			}
			ExportButton.Content = importExportButtonText;
		}

		public event NavMenuButtonSelectedEventHandler NavMenuButtonSelected;

		/// <summary>
		/// A sender that is not a RadMenuItem throws on the cast rather than yielding null, so the
		/// check only covers a null sender. Every listed tag raises the event with that same tag,
		/// and any other tag falls through silently.
		/// </summary>
		private void MenuItemClicked(object sender, RadRoutedEventArgs e)
		{
			var mi = (RadMenuItem) sender;
			if (mi == null) return;
			var tag = (NavMenuTags) mi.Tag;

			switch (tag)
			{
				case NavMenuTags.CloudUpload:
					{
                        var args = new NavMenuButtonPressedEventArgs
                        {
                            PressedButton = tag
                        };
                        OnNavMenuButtonSelected(args);
                        break;
					}
				case NavMenuTags.CsvExport:
					{
						var args = new NavMenuButtonPressedEventArgs{ PressedButton = tag};
						OnNavMenuButtonSelected(args);
					    break;
					}
	
				case NavMenuTags.FvCurve:
					{
						var args = new NavMenuButtonPressedEventArgs { PressedButton = tag };
						OnNavMenuButtonSelected(args);
						break;
					}
                case NavMenuTags.DownloadPeopleForTest:
                    {
						var args = new NavMenuButtonPressedEventArgs { PressedButton = tag };
						OnNavMenuButtonSelected(args);
						break;
					}
                case NavMenuTags.ExportPreTestsCloud:
                    {
						var args = new NavMenuButtonPressedEventArgs { PressedButton = tag };
						OnNavMenuButtonSelected(args);
						break;
					}
                case NavMenuTags.ImportPreTestsCloud:
                    {
						var args = new NavMenuButtonPressedEventArgs { PressedButton = tag };
						OnNavMenuButtonSelected(args);
						break;
					}
                case NavMenuTags.ExportPeopleFromList:
                    {
						var args = new NavMenuButtonPressedEventArgs { PressedButton = tag };
						OnNavMenuButtonSelected(args);
						break;
					}
                case NavMenuTags.ExportTestDefCloud:
                    {
						var args = new NavMenuButtonPressedEventArgs { PressedButton = tag };
						OnNavMenuButtonSelected(args);
						break;
					}
			}
		}

		/// <summary>
		/// Only Spreadsheet raises the event; Export and Graphs break without doing anything.
		/// </summary>
		private void MenuButtonClicked(object sender, RoutedEventArgs e)
		{
			var button = (Button) sender;
			if (button == null) return;
			var tag = (NavMenuTags) button.Tag;

			switch (tag)
			{
				case NavMenuTags.Export:
					{
						break;
					}
				case NavMenuTags.Graphs:
					{
						break;
					}
				case NavMenuTags.Spreadsheet:
					{
	                    var args = new NavMenuButtonPressedEventArgs
	                                   {
	                                       PressedButton = tag
	                                   };
	                    OnNavMenuButtonSelected(args);

					    // Disabled right after raising the event, to block repeated sends.
					    // OnTestSelectionChanged re-enables it once at least one test is selected.
					    SendToSpreadsheetButton.IsEnabled = false;
						break;
					}
			}
		}

		private void CulturePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// LocalizeDictionary reports other property changes too; only a culture switch
			// requires re-translating the caption.
			if (e.PropertyName != "Culture") return;
			string importExportButtonText;
			// Must stay in step with the captions chosen in the section constructor.
			// TemplatePeopleList reaches the default branch, which gives the generic caption.
			switch (_appSection)
			{
				case AppSections.PeopleList:
					importExportButtonText = _translator.Convert("ImportExportPeople", null, null, null) as string;
					break;
				case AppSections.TemplateList:
					importExportButtonText = _translator.Convert("ImportExportTests", null, null, null) as string;
					break;
				case AppSections.PeopleTemplateList:
					importExportButtonText = _translator.Convert("ImportExportTests", null, null, null) as string;
					break;
				default:
					importExportButtonText = _translator.Convert("ImportExport", null, null, null) as string;
					break;
			}
			ExportButton.Content = importExportButtonText;
		}

		protected virtual void OnNavMenuButtonSelected(NavMenuButtonPressedEventArgs args)
		{
			// The null-conditional call makes raising with no subscribers a no-op.
			NavMenuButtonSelected?.Invoke(this, args);
		}

		/// <summary>
		/// Public so the host can wire it to its selection event. Example: with 3 tests selected,
		/// the Cloud license and no RawData, cloud upload is enabled and CSV export disabled. With
		/// 0 selected, every count-based item is disabled. The FV item ignores the count and
		/// follows FvAvailable alone.
		/// </summary>
		public void OnTestSelectionChanged(object sender, TestSelectionChangedEventArgs args)
		{
			var testsSelected = args.TestsSelected;

			CloudUploadMenuItem.IsEnabled = testsSelected > 0 && _canCloudUpload;
			CsvExportMenuItem.IsEnabled = testsSelected > 0 && _canCsvExport;
			ExportTestsMenuItem.IsEnabled = testsSelected > 0;
			SendToSpreadsheetButton.IsEnabled = testsSelected > 0;
			ExportTestDefMenuItem.IsEnabled = testsSelected > 0;
			FvGraphMenuItem.IsEnabled = args.FvAvailable;
		}

		/// <summary>
		/// Has no dispatcher check, unlike ChangeMenuItemVisibility, so it must be called on the UI
		/// thread. Enum values not listed are ignored.
		/// </summary>
		public void ChangeButtonVisibility(NavMenuControlButtons button, bool isVisible)
		{
			switch (button)
			{
				case NavMenuControlButtons.ExportButton:
					ExportButton.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
				case NavMenuControlButtons.GraphsButton:
					GraphsButton.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
				case NavMenuControlButtons.SpreadsheetButton:
					SendToSpreadsheetButton.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
			}
		}

		public void ChangeMenuItemVisibility(NavMenuControlItems item, bool isVisible)
		{
			// Calls from another thread are queued to the UI thread and the method returns at
			// once, so the change shows up later, asynchronously. The queued call then passes this
			// check and falls through to the switch.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => ChangeMenuItemVisibility(item, isVisible)));
				return;
			}

			switch (item)
			{
				case NavMenuControlItems.CloudUploadItem:
					CloudUploadMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
				case NavMenuControlItems.PeopleCloudItem:
					PeopleCloudDownloadMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
                case NavMenuControlItems.ExportPeopleItem:
                    ImportExportPeopleMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
			        break;
                case NavMenuControlItems.CsvExportItem:
					CsvExportMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
				case NavMenuControlItems.ImportTestsItem:
					ImportTestsMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
				case NavMenuControlItems.ExportTestsItem:
					ExportTestsMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
				case NavMenuControlItems.ExportTestDefItem:
					ExportTestDefMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
				case NavMenuControlItems.FvItem:
					FvGraphMenuItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
					break;
			}
		}

		/// <summary>
		/// Removing the handler from the singleton is the only cleanup this control does.
		/// </summary>
		public void Dispose()
		{
			LocalizeDictionary.Instance.PropertyChanged -= CulturePropertyChanged;
		}
	}
}
