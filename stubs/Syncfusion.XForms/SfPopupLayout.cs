// Stand-in for Syncfusion SfPopupLayout: a popup as a plain Xamarin.Forms view; Show/Dismiss toggle IsOpen.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AppearanceMode
    {
        OneButton,
        TwoButton
    }

    /// <summary>
    /// A popup. Opening it builds its PopupView (header, content, footer buttons) and lists it in
    /// OpenPopups, where the host finds it to show and tap; closing it removes it and raises Closed.
    /// </summary>
    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        static readonly List<SfPopupLayout> Open = new List<SfPopupLayout>();

        public event EventHandler Closed;

        public PopupView PopupView { get; set; } = new PopupView();

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>Host: the popups open now, oldest first.</summary>
        public static IReadOnlyList<SfPopupLayout> OpenPopups
        {
            get
            {
                lock (Open)
                {
                    return Open.ToArray();
                }
            }
        }

        public void Show(bool isFullScreen = false)
        {
            IsOpen = true;
        }

        public void Dismiss()
        {
            IsOpen = false;
        }

        void OnIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                PopupView.Build(this);
                lock (Open)
                {
                    Open.Add(this);
                }
            }
            else
            {
                lock (Open)
                {
                    Open.Remove(this);
                }
                PopupView.Content = null;
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The popup's box. Its Content is built when the popup opens: the header (HeaderTemplate, or
    /// HeaderTitle as a label, with a Close button if ShowCloseButton), the ContentTemplate's view and
    /// the footer (decline and accept buttons as AppearanceMode asks). A button runs its command and
    /// closes the popup; a command that cannot execute keeps it open.
    /// </summary>
    public class PopupView : ContentView
    {
        public AppearanceMode AppearanceMode { get; set; } = AppearanceMode.OneButton;

        public string AcceptButtonText { get; set; } = "ACCEPT";

        public string DeclineButtonText { get; set; } = "DECLINE";

        public ICommand AcceptCommand { get; set; }

        public ICommand DeclineCommand { get; set; }

        public string HeaderTitle { get; set; } = "Title";

        public DataTemplate HeaderTemplate { get; set; }

        public DataTemplate ContentTemplate { get; set; }

        public bool ShowHeader { get; set; } = true;

        public bool ShowFooter { get; set; } = true;

        public bool ShowCloseButton { get; set; } = true;

        internal void Build(SfPopupLayout popup)
        {
            var box = new StackLayout { Orientation = StackOrientation.Vertical };
            if (ShowHeader)
            {
                var header = new StackLayout { Orientation = StackOrientation.Horizontal };
                header.Children.Add(HeaderTemplate?.CreateContent() as View ?? new Label { Text = HeaderTitle });
                if (ShowCloseButton)
                {
                    header.Children.Add(CreateButton("Close", null, popup));
                }
                box.Children.Add(header);
            }
            if (ContentTemplate?.CreateContent() is View content)
            {
                box.Children.Add(content);
            }
            if (ShowFooter)
            {
                var footer = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
                if (AppearanceMode == AppearanceMode.TwoButton)
                {
                    footer.Children.Add(CreateButton(DeclineButtonText, DeclineCommand, popup));
                }
                footer.Children.Add(CreateButton(AcceptButtonText, AcceptCommand, popup));
                box.Children.Add(footer);
            }
            Content = box;
        }

        static Button CreateButton(string text, ICommand command, SfPopupLayout popup)
        {
            var button = new Button { Text = text };
            button.Clicked += (sender, e) =>
            {
                if (command != null && !command.CanExecute(null))
                {
                    return;
                }
                command?.Execute(null);
                popup.Dismiss();
            };
            return button;
        }
    }
}

namespace Syncfusion.SfPopupLayout.XForms
{
    /// <summary>The popup's older namespace, which the app still imports; its types are in Syncfusion.XForms.PopupLayout.</summary>
    public static class LegacyNamespace
    {
    }
}
