/*
 * Android renderer for ExtendedButton that passes native long clicks to the button's OnLongClick.
 * Each time the element changes and a native control exists, it stores the new element and rewires
 * the LongClick handler.
 */
using System;

using Android.Content;

using OMN3.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using OMN3Core.Find;

[assembly: ExportRenderer(typeof(ExtendedButton), typeof(global::OMN3.Droid.Renderers.ExtendedButtonRenderer))]
namespace OMN3.Droid.Renderers
{
    public class ExtendedButtonRenderer : ButtonRenderer
    {
        #region Fields

        private ExtendedButton _button;

        #endregion


        #region Constructors

        public ExtendedButtonRenderer(Context context) : base(context)
        { }

        #endregion


        #region Overrides

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The cast needs the element to be an ExtendedButton, which the ExportRenderer
                // registration supplies.
                _button = (ExtendedButton)e.NewElement;
                // Removing the handler before adding it keeps a single subscription when
                // OnElementChanged runs again on the same control.
                Control.LongClick -= LongClicked;
                Control.LongClick += LongClicked;
            }
        }

        #endregion


        #region Methods

        void LongClicked(object sender, EventArgs e)
        {
            _button.OnLongClick();
        }

        #endregion
    }
}
