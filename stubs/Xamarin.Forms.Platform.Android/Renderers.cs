// Stand-in for the renderer and effect bases of Xamarin.Forms.Platform.Android: a renderer ties
// an element to a native view (Android.Views stand-ins) and lets platform effects reach the
// view's container and control. [ExportRenderer] registers a renderer for an element type.
using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AButton = Android.Widget.Button;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

[assembly: ExportRenderer(typeof(Button), typeof(ButtonRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        /// <summary>The native container view.</summary>
        AView View { get; }

        /// <summary>The native control inside the container, if the element has one.</summary>
        AView NativeControl { get; }

        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        AView IVisualElementRenderer.NativeControl => NativeControl;

        internal virtual AView NativeControl => null;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            if (old != null && old.EffectControlProvider == this)
                old.EffectControlProvider = null;
            if (element != null)
                element.EffectControlProvider = this;
        }

        /// <summary>
        /// A wrong element type throws InvalidCastException here, where Xamarin.Forms throws
        /// ArgumentException.
        /// </summary>
        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                OnRegisterEffect(platformEffect);
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect)
        {
            effect.SetContainer(this);
            effect.SetControl(NativeControl);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView NativeControl => Control;

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    /// <summary>A native button whose click reaches the Xamarin.Forms button.</summary>
    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only the click is wired here; the Android ButtonRenderer also copies the text, font and
        /// colours to the native button.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                var button = new AButton(Context);
                button.Click += (sender, args) => ((IButtonController)Element)?.SendClicked();
                SetNativeControl(button);
            }
        }
    }

    /// <summary>The renderer of an element that has no renderer of its own: a text view for text
    /// elements, no control for layouts and pages, a plain view for the rest.</summary>
    internal sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        AView _control;

        public DefaultRenderer(Context context) : base(context)
        {
        }

        internal override AView NativeControl => _control;

        protected override void OnElementChanged(ElementChangedEventArgs<VisualElement> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || _control != null)
                return;
            switch (e.NewElement)
            {
                case Label _:
                case Entry _:
                case Editor _:
                case SearchBar _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    _control = new ATextView(Context);
                    break;
                case Layout _:
                case Page _:
                    break;
                default:
                    _control = new AView(Context);
                    break;
            }
        }
    }

    /// <summary>
    /// Empty here; the Xamarin.Forms CellRenderer builds the native view of a cell.
    /// </summary>
    public class CellRenderer : IRegisterable
    {
    }

    public class SwitchCellRenderer : CellRenderer
    {
    }
}
