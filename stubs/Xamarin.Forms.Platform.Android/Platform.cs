// Stand-in for the Android platform of Xamarin.Forms (Xamarin.Forms.Platform.Android.Platform):
// it gives each element of the page shown a renderer, sets its IsPlatformEnabled as a renderer
// does, lays the page out at the display size, sends Appearing / Disappearing as pages come and
// go, and hands DisplayAlert, DisplayActionSheet and DisplayPromptAsync requests to the host's
// hooks (with no hook the request stays pending).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> s_renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly ConditionalWeakTable<Page, object> s_watched = new ConditionalWeakTable<Page, object>();
        static readonly object s_popupSubscriber = new object();
        static Page s_shownRoot;
        static Page s_shownLeaf;
        static bool s_showPosted;

        /// <summary>A page asked for an alert; answer with args.SetResult(bool).</summary>
        public static event Action<Page, AlertArguments> AlertRequested;

        /// <summary>A page asked for an action sheet; answer with args.SetResult(button text).</summary>
        public static event Action<Page, ActionSheetArguments> ActionSheetRequested;

        /// <summary>A page asked for a prompt; answer with args.SetResult(text, or null to cancel).</summary>
        public static event Action<Page, PromptArguments> PromptRequested;

        /// <summary>The page on screen: the top modal page, else the application's main page.</summary>
        public static Page ShownPage => s_shownRoot;

        internal static void SubscribeToPopups()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(s_popupSubscriber, Page.AlertSignalName, (page, args) => AlertRequested?.Invoke(page, args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_popupSubscriber, Page.ActionSheetSignalName, (page, args) => ActionSheetRequested?.Invoke(page, args));
            MessagingCenter.Subscribe<Page, PromptArguments>(s_popupSubscriber, Page.PromptSignalName, (page, args) => PromptRequested?.Invoke(page, args));
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            s_renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>Makes the renderer registered for the element's type (or a default one) and
        /// ties it to the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, global::Android.Content.Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        /// <summary>Gives every element of the page (and of the cells of its lists and tables) a
        /// renderer and IsPlatformEnabled, then lays the page out at width x height. Elements
        /// added to the page later get theirs as they arrive.</summary>
        public static void Attach(Page page, double width, double height)
        {
            EnableTree(page);
            if (!s_watched.TryGetValue(page, out _))
            {
                s_watched.Add(page, null);
                page.DescendantAdded += (sender, e) =>
                {
                    if (e.Element is VisualElement added)
                        EnableTree(added);
                };
            }
            var bounds = new Rectangle(0, 0, width, height);
            if (page.Bounds != bounds)
                page.Layout(bounds);
            else
                page.ForceLayout();
            LayOutCells(page);
        }

        /// <summary>Clicks the element's native control as a tap does; false if it has none
        /// that takes clicks.</summary>
        public static bool PerformClick(VisualElement element)
        {
            var control = GetRenderer(element)?.NativeControl;
            var clicked = false;
            if (control != null)
                Looper.MainLooper.RunAsMain(() => clicked = control.PerformClick());
            return clicked;
        }

        /// <summary>Long-presses the element's native control (or its container when it has no
        /// control); true if a handler took it.</summary>
        public static bool PerformLongClick(VisualElement element)
        {
            var renderer = GetRenderer(element);
            var handled = false;
            if (renderer != null)
                Looper.MainLooper.RunAsMain(() => handled = (renderer.NativeControl ?? renderer.View).PerformLongClick());
            return handled;
        }

        /// <summary>The back key: the page shown may handle it, else the top modal page is
        /// popped; false if neither happened (the activity then finishes).</summary>
        internal static bool SendBackButtonPressed(Application application)
        {
            var main = application.MainPage;
            if (main == null)
                return false;
            var modals = main.Navigation.ModalStack;
            var root = modals.Count > 0 ? modals[modals.Count - 1] : main;
            if (root.SendBackButtonPressed())
                return true;
            if (modals.Count == 0)
                return false;
            main.Navigation.PopModalAsync();
            return true;
        }

        /// <summary>Shows the application's current page at the display size, after the work
        /// that is running now (navigation changes come in bursts).</summary>
        internal static void ShowSoon(Application application)
        {
            if (s_showPosted)
                return;
            s_showPosted = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                s_showPosted = false;
                Show(application);
            });
        }

        internal static void Show(Application application)
        {
            var main = application.MainPage;
            Page root = null;
            if (main != null)
            {
                var modals = main.Navigation.ModalStack;
                root = modals.Count > 0 ? modals[modals.Count - 1] : main;
                var size = Device.Info.ScaledScreenSize;
                Attach(root, size.Width, size.Height);
            }
            var leaf = root;
            while (leaf is IPageContainer<Page> container && container.CurrentPage != null)
                leaf = container.CurrentPage;

            if (root != s_shownRoot)
            {
                s_shownRoot?.SendDisappearing();
                s_shownRoot = root;
                s_shownLeaf = leaf;
                root?.SendAppearing();
            }
            else if (leaf != s_shownLeaf)
            {
                s_shownLeaf?.SendDisappearing();
                s_shownLeaf = leaf;
                leaf?.SendAppearing();
            }
        }

        internal static void Hide()
        {
            s_shownRoot?.SendDisappearing();
            s_shownRoot = null;
            s_shownLeaf = null;
        }

        static void EnableTree(VisualElement root)
        {
            foreach (var element in new Element[] { root }.Concat(root.Descendants()).OfType<VisualElement>().ToList())
                Enable(element);
        }

        static void Enable(VisualElement element)
        {
            if (GetRenderer(element) == null)
            {
                var renderer = CreateRendererWithContext(element, Forms.Context ?? global::Android.App.Application.Context);
                s_renderers.AddOrUpdate(element, renderer);
            }
            element.IsPlatformEnabled = true;
        }

        /// <summary>Realises the cells of the page's list and table views, as the native lists
        /// do, and lays out the views of view cells at the list's width.</summary>
        static void LayOutCells(Page page)
        {
            foreach (var element in page.Descendants().ToList())
            {
                IEnumerable<Cell> cells;
                double rowHeight;
                switch (element)
                {
                    case ListView list:
                        cells = ListCells(list);
                        rowHeight = list.HasUnevenRows ? -1 : list.RowHeight;
                        break;
                    case TableView table:
                        cells = table.Root.SelectMany(section => section);
                        rowHeight = table.HasUnevenRows ? -1 : table.RowHeight;
                        break;
                    default:
                        continue;
                }
                var width = ((VisualElement)element).Width;
                foreach (var cell in cells.OfType<ViewCell>().ToList())
                {
                    if (cell.View == null || width <= 0)
                        continue;
                    EnableTree(cell.View);
                    var height = cell.Height > 0 ? cell.Height
                        : rowHeight > 0 ? rowHeight
                        : Math.Max(40, cell.View.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height);
                    cell.View.Layout(new Rectangle(0, 0, width, height));
                }
            }
        }

        static IEnumerable<Cell> ListCells(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
                return items;
            var cells = new List<Cell>();
            for (int i = 0; i < items.Count; i++)
            {
                var group = items.GetGroup(i);
                if (group.HeaderContent != null)
                    cells.Add(group.HeaderContent);
                cells.AddRange(group);
            }
            return cells;
        }
    }
}
