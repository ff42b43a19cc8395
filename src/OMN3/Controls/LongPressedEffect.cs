using System.Windows.Input;
using Xamarin.Forms;

namespace OMN3.Controls
{
    /// <summary>
    /// Long press on a view runs the attached Command with CommandParameter. The platform side
    /// (AndroidLongPressedEffect) is found through the "OMN3" resolution group.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        /// <summary>
        /// The id must equal the resolution group name plus the platform effect's export name. If
        /// it doesn't, the effect does not attach and a long press does nothing.
        /// </summary>
        public LongPressedEffect() : base("OMN3." + nameof(LongPressedEffect))
        {
        }

        /// <summary>
        /// An attached property, so Command is set on the view the effect is attached to. The
        /// platform side reads it from there through GetCommand.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public static object GetCommandParameter(BindableObject view)
        {
            return view.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(CommandParameterProperty, value);
        }
    }
}
