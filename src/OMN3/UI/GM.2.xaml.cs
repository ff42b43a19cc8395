/*
 * Builds the page in code: a list bound to GMVM items and selection, a busy indicator, a
 * new-folder and sync toolbar, and an info panel.
 */
using Xamarin.Forms;

using OMN3.Converters;
using OMN3.Converters.MelvatraCloud;
using OMN3.Services;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3.ViewModels.MelvatraCloud;

namespace OMN3.UI
{
    public partial class GM : ContentPage
    {
        private ListView listView;
        private StackLayout progressView;
        private Image BtnNewFolder;
        private Image BtnSync;
        private StackLayout StkInfoPanel;

        public GM()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The app-wide resources must hold these row-height keys as int and BarColor as Color, or
        /// the casts fail.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            var booleanNegationConverter = new BooleanNegationConverter();
            resources.Add("BooleanNegationConverter", booleanNegationConverter);
            resources.Add("MelvatraCloudNameConverter", new MelvatraCloudNameConverter());
            resources.Add("GpxFolderToBoolConverter", new GpxFolderToBoolConverter());
            resources.Add("GpxFileToBoolConverter", new GpxFileToBoolConverter());

            var folderTemplate = new DataTemplate(LoadFolderTemplate);
            resources.Add("folderTemplate", folderTemplate);
            var fileTemplate = new DataTemplate(LoadFileTemplate);
            resources.Add("fileTemplate", fileTemplate);
            var contentTemplate = new DataTemplate(LoadContentTemplate);
            resources.Add("contentTemplate", contentTemplate);
            var trackTemplate = new DataTemplate(LoadTrackTemplate);
            resources.Add("trackTemplate", trackTemplate);
            var trackSegmentTemplate = new DataTemplate(LoadTrackSegmentTemplate);
            resources.Add("trackSegmentTemplate", trackSegmentTemplate);

            var templateSelector = new GMTemplateSelector
            {
                FolderTemplate = folderTemplate,
                FileTemplate = fileTemplate,
                TrackTemplate = trackTemplate,
                TrackSegmentTemplate = trackSegmentTemplate,
                ContentTemplate = contentTemplate
            };
            resources.Add("gmTemplateSelector", templateSelector);

            Title = "RTW";
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");

            var appResources = Application.Current.Resources;

            var root = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d
            };

            listView = new ListView
            {
                StyleId = "listView",
                HasUnevenRows = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            listView.SetBinding(ListView.ItemsSourceProperty, "GMVM.Items");
            listView.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
            listView.SetBinding(IsEnabledProperty, new Binding("GMVM.IsInAction", converter: booleanNegationConverter));
            listView.SetBinding(ListView.SelectedItemProperty, "GMVM.SelectedItem");
            listView.ItemTapped += listView_ItemTapped;
            listView.ItemTemplate = templateSelector;
            listView.RowHeight = new OnIdiom<int>
            {
                Default = (int)appResources["ListViewRowHeightDefault"],
                Desktop = (int)appResources["ListViewRowHeightDesktop"],
                Phone = (int)appResources["ListViewRowHeightPhone"]
            };
            root.Children.Add(listView);

            progressView = new StackLayout
            {
                StyleId = "progressView",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            progressView.SetBinding(IsVisibleProperty, "GMVM.IsProcessing");
            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "GMVM.IsProcessing");
            progressView.Children.Add(activityIndicator);
            root.Children.Add(progressView);

            var separator = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = (Color)appResources["BarColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d,
                Padding = new Thickness(1d),
                HeightRequest = 2d,
                VerticalOptions = LayoutOptions.End
            };
            root.Children.Add(separator);

            var toolbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = (Color)appResources["BarColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 20d,
                Padding = new Thickness(10d),
                HeightRequest = 25d,
                VerticalOptions = LayoutOptions.End,
                IsVisible = new OnIdiom<bool> { Phone = true, Tablet = true, Default = false }
            };

            BtnNewFolder = new Image
            {
                StyleId = "BtnNewFolder",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            BtnNewFolder.SetDynamicResource(Image.SourceProperty, "ImageSourceNewFolder");
            BtnNewFolder.SetBinding(IsEnabledProperty, new Binding("GMVM.IsInAction", converter: booleanNegationConverter));
            var newFolderTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            newFolderTap.SetBinding(TapGestureRecognizer.CommandProperty, "GMVM.CommandNewFolder");
            BtnNewFolder.GestureRecognizers.Add(newFolderTap);
            toolbar.Children.Add(BtnNewFolder);

            BtnSync = new Image
            {
                StyleId = "BtnSync",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            BtnSync.SetDynamicResource(Image.SourceProperty, "ImageSourceSync");
            BtnSync.SetBinding(IsEnabledProperty, new Binding("GMVM.IsInAction", converter: booleanNegationConverter));
            var syncTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            syncTap.SetBinding(TapGestureRecognizer.CommandProperty, "GMVM.CommandSync");
            BtnSync.GestureRecognizers.Add(syncTap);
            toolbar.Children.Add(BtnSync);

            root.Children.Add(toolbar);

            StkInfoPanel = new StackLayout
            {
                StyleId = "StkInfoPanel",
                HeightRequest = 350d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            StkInfoPanel.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
            root.Children.Add(StkInfoPanel);

            Content = root;
        }
    }
}
