/*
 * Turns the horizontal DPI of a Graphics object's device into a scale factor relative to 96 DPI,
 * by asking GDI through the object's device context handle.
 */
using System.Runtime.InteropServices;

namespace TicketCreator
{
    public static class DpiHelper
    {
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        public static float GetScaleFactor(Graphics g)
        {
            IntPtr hdc = g.GetHdc();
            int dpiX = GetDeviceCaps(hdc, LOGPIXELSX);
            // The handle is released before returning because the Graphics object cannot be drawn
            // on while its handle is held.
            g.ReleaseHdc(hdc);
            return dpiX / 96f; // 100% = 96
        }
    }
}
