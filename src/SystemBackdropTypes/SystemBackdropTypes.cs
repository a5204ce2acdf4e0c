/*
 * Wraps two Desktop Window Manager calls from dwmapi.dll that act on a window handle: one extends
 * the frame into the client area using a MARGINS value, and one sets a window attribute to an
 * integer. Both wrappers return the native HRESULT unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace SystemBackdropTypes
{
    public class ParameterTypes
    {

        public ParameterTypes()
        {

        }

        [Flags]
        public enum DWMWINDOWATTRIBUTE
        {
            DWMWA_USE_IMMERSIVE_DARK_MODE = 20,
            DWMWA_SYSTEMBACKDROP_TYPE = 38
        }
        public struct MARGINS
        {
            public Int32 cxLeftWidth;
            public Int32 cxRightWidth;
            public Int32 cyTopHeight;
            public Int32 cyBottomHeight;
        }
    }
    public static class Methods
    {
        [DllImport(@"DwmApi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(
            IntPtr hwnd,
            ref ParameterTypes.MARGINS pMarInset);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(
            IntPtr hwnd,
            ParameterTypes.DWMWINDOWATTRIBUTE dwAttribute,
            ref int pvAttribute,
            int cbAttribute);

        public static int ExtendFrame(IntPtr hwnd, ParameterTypes.MARGINS margins)
        {
            return DwmExtendFrameIntoClientArea(hwnd, ref margins);
        }
        public static int SetWindowAttribute(IntPtr hwnd, ParameterTypes.DWMWINDOWATTRIBUTE attribute, int parameter)
        {
            // Marshal.SizeOf(true) measures a boxed bool marshalled as a 4-byte Win32 BOOL, so
            // cbAttribute is 4, which matches the int passed by reference.
            return DwmSetWindowAttribute(hwnd, attribute, ref parameter, Marshal.SizeOf(true));
        }

    }
}
