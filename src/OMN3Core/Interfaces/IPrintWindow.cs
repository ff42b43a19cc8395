/*
 * Print window with show, close and refresh, plus PrintBoxes returning PixelRect regions and an
 * Instantiated check.
 */
namespace OMN3Core.Interfaces
{
    using System.Collections.Generic;
    using OMN2.Grids;
    using SkiaSharp;

    public interface IPrintWindow
    {
        void Show();

        void Close();

        void Refresh();

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e);

        List<PixelRect> PrintBoxes();
        bool Instantiated();
    }
}
