/*
 * Android side of LongPressedEffect. When attached, it makes the native view long-clickable and,
 * on each long click, runs the command and parameter that LongPressedEffect stores on the element.
 * It hooks the native Control when there is one, and otherwise the Container. The assembly
 * attributes register it under the group "OMN3" and the shared effect's name, so that effect
 * resolves to this class. Both touch and long-click events are left unhandled, so other handlers
 * still receive them.
 */
using Android.Views;

using OMN3.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("OMN3")]
[assembly: ExportEffect(typeof(OMN3.Droid.Renderers.AndroidLongPressedEffect), nameof(LongPressedEffect))]
namespace OMN3.Droid.Renderers
{
    public class AndroidLongPressedEffect : PlatformEffect
    {
        #region Fields

        /// <summary>
        /// Stops the handlers from being hooked twice, and stops unhooking when nothing was hooked.
        /// </summary>
        private bool _attached;

        #endregion


        #region Methods

        public static void Initialize()
        { }

        protected override void OnAttached()
        {
            if (!_attached)
            {
                if (Control != null)
                {
                    Control.LongClickable = true;
                    Control.LongClick += Control_LongClick;
                    Control.Touch += Control_Touch;
                }
                else
                {
                    Container.LongClickable = true;
                    Container.LongClick += Control_LongClick;
                    Container.Touch += Control_Touch;
                }

                _attached = true;
            }
        }

        void Control_Touch(object sender, global::Android.Views.View.TouchEventArgs e)
        {
            // Leaving Handled false passes the touch on to the view's normal handling.
            e.Handled = false;
        }

        void Control_LongClick(object sender, global::Android.Views.View.LongClickEventArgs e)
        {
            // When no command is set on the element, command is null and nothing runs.
            var command = LongPressedEffect.GetCommand(Element);
            command?.Execute(LongPressedEffect.GetCommandParameter(Element));

            e.Handled = false;
        }

        protected override void OnDetached()
        {
            if (_attached)
            {
                if (Control != null)
                {
                    Control.LongClickable = true;
                    Control.LongClick -= Control_LongClick;
                }
                else
                {
                    Container.LongClickable = true;
                    Container.LongClick -= Control_LongClick;
                }

                _attached = false;
            }
        }

        #endregion
    }
}
