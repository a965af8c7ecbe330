namespace Privivia.ObdeRex.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Caliburn.Micro;
    using Domain.Entities.Net.EventArgs;
    using Domain.Entities.Net.EventHandlers;
    using Domain.Interfaces.LicenseManager;
    using Domain.Services.Tools;
    using Telerik.Windows;
    using Telerik.Windows.Controls;
    using Domain.Entities.Enums;

    /// <summary>
    ///     Interaction logic for NavigationMenuControl.xaml
    /// </summary>
    public partial class NavigationMenuControl : UserControl
    {
        /// <summary>
        /// Read once from the licence in the constructor; a licence change is not picked up until a
        /// new control is created.
        /// </summary>
        private bool _canCloudUpload;
        private bool _canCsvExport;

        public NavigationMenuControl()
        {
            InitializeComponent();

            // The click handlers choose an action by switching on Tag, so every item that raises a
            // click needs a NavMenuTags value here.
            ExportButton.Tag = NavMenuTags.MenuExport;
            GraphsButton.Tag = NavMenuTags.Graphs;
            SendToSpreadsheetButton.Tag = NavMenuTags.Spreadsheet;

            FvGraphMenuItem.Tag = NavMenuTags.FrontalView;
            CloudUploadMenuItem.Tag = NavMenuTags.CloudUpload;
            CsvExportMenuItem.Tag = NavMenuTags.CsvExport;

            var licenseChecker = IoC.Get<ILicenseChecker>();
            if (licenseChecker.Features.HasFlag(AppFeatures.Cloud))
            {
                _canCloudUpload = true;
            }

            if (licenseChecker.Features.HasFlag(AppFeatures.RawData))
            {
                _canCsvExport = true;
            }
        }

        /// <summary>
        /// Each export and graph entry raises NavMenuButtonSelected with its own tag; entries whose
        /// tag has no case are ignored.
        /// </summary>
        private void MenuItemClicked(object sender, RadRoutedEventArgs e)
        {
            var senderControl = (RadMenuItem)sender;
            if (senderControl == null) return;

            var navMenuValue = (NavMenuTags)senderControl.Tag;
            switch (navMenuValue)
            {
                case NavMenuTags.CloudUpload:
                {
                    var args = new NavMenuButtonPressedEventArgs
                    {
                        PressedButton = navMenuValue
                    };
                    OnNavMenuButtonSelected(args);
                }
                    break;
                case NavMenuTags.CsvExport:
                {
                    var args = new NavMenuButtonPressedEventArgs
                    {
                        PressedButton = navMenuValue
                    };
                    OnNavMenuButtonSelected(args);
                }
                    break;
                case NavMenuTags.FrontalView:
                {
                    var args = new NavMenuButtonPressedEventArgs
                    {
                        PressedButton = navMenuValue
                    };
                    OnNavMenuButtonSelected(args);
                }
                    break;
            }
        }

        /// <summary>
        /// Only the spreadsheet button wires this handler in XAML; Export and Graphs open their
        /// context menus on click instead.
        /// </summary>
        private void MenuButtonClicked(object sender, RoutedEventArgs e)
        {
            var senderControl = (Button)sender;
            if (senderControl == null) return;

            var navMenuValue = (NavMenuTags)senderControl.Tag;
            switch (navMenuValue)
            {
                case NavMenuTags.MenuExport:
                    break;

                case NavMenuTags.Graphs:
                    break;

                case NavMenuTags.Spreadsheet:
                    {
                        var args = new NavMenuButtonPressedEventArgs
                        {
                            PressedButton = navMenuValue
                        };
                        OnNavMenuButtonSelected(args);
                        // Disabled after sending so the same selection is not sent twice; the next
                        // selection change re-enables it.
                        SendToSpreadsheetButton.IsEnabled = false;
                    }
                    break;
            }
        }

        public event NavMenuButtonSelectedEventHandler NavMenuButtonSelected;
        protected virtual void OnNavMenuButtonSelected(NavMenuButtonPressedEventArgs args)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null dereference.
            NavMenuButtonSelectedEventHandler handler = NavMenuButtonSelected;
            if (handler != null) handler.Invoke(this, args);
        }


        /// <summary>
        /// Enables the menu entries that can be used with the current test selection.
        /// </summary>
        public void OnTestSelectionChanged(object sender, TestSelectionChangedEventArgs args)
        {
            var testsSelected = args.TestsSelected;
            // Export entries need both at least one selected test and the licensed feature; zero
            // tests disables them regardless of licence.
            CloudUploadMenuItem.IsEnabled = (testsSelected > 0)  && _canCloudUpload;
            CsvExportMenuItem.IsEnabled = ( testsSelected > 0 ) && _canCsvExport;
            SendToSpreadsheetButton.IsEnabled = (testsSelected > 0);
            // The frontal view depends only on FvAvailable, not on how many tests are selected.
            FvGraphMenuItem.IsEnabled = (args.FvAvailable);
        }
    }
}
