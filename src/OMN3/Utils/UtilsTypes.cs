/*
 * ICloseable lets an object ask its owner to close it; TouchManipulationMode lists the pan, scale
 * and rotate gesture modes.
 */
using System;

namespace OMN3.Utils
{
    internal interface ICloseable
    {
        event EventHandler<EventArgs> RequestClose;
    }

    public enum TouchManipulationMode
    {
        None,
        PanOnly,
        IsotropicScale,
        AnisotropicScale,
        ScaleRotate,
        ScaleDualRotate
    }
}
