/*
 * Extends the DWM glass frame into a WPF window's client area when desktop composition is on,
 * scaling the margins from device-independent units to pixels. Otherwise it gives the window the
 * system window brush. A missing dwmapi.dll is ignored and leaves the window unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

internal sealed class GlassFrameHelper
{
    [DllImport("dwmapi.dll")]
    private static extern int DwmIsCompositionEnabled(ref int pfEnabled);

    [DllImport("dwmapi.dll")]
    private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref GlassMargins pMarInset);

    public static void ExtendGlassFrame(Window window, Thickness margin)
    {
        try
        {
            var dwmEnabled = 0;
            DwmIsCompositionEnabled(ref dwmEnabled);

            // dwmEnabled stays 0 if the call fails, which selects the fallback branch.
            if (Environment.OSVersion.Version.Major > 5 && dwmEnabled > 0)
            {
                var helper = new WindowInteropHelper(window);
                // The window must already have its handle, or no HwndSource is found for it.
                var source = HwndSource.FromHwnd(helper.Handle);
                source.CompositionTarget.BackgroundColor = Colors.Transparent;
                var graphics = System.Drawing.Graphics.FromHwnd(source.Handle);
                // WPF units are 1/96 inch, so at 144 DPI a margin of 10 becomes 15 pixels, and the
                // int cast truncates any fraction.
                var dpiScaleX = graphics.DpiX / 96.0f;
                var dpiScaleY = graphics.DpiY / 96.0f;
                graphics.Dispose();

                var newMargin = new GlassMargins()
                {
                    Left = (int)(margin.Left * dpiScaleX),
                    Right = (int)(margin.Right * dpiScaleX),
                    Top = (int)(margin.Top * dpiScaleY),
                    Bottom = (int)(margin.Bottom * dpiScaleY),
                };

                window.Background = Brushes.Transparent;
                DwmExtendFrameIntoClientArea(source.Handle, ref newMargin);
            }
            else
            {
                window.Background = SystemColors.WindowBrush;
            }
        }
        catch (DllNotFoundException)
        {
        }
    }

    /// <summary>
    /// Field order matches the Win32 MARGINS layout of left, right, top and bottom.
    /// </summary>
    private struct GlassMargins
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }
}
