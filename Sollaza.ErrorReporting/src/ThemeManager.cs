/*
 * Reads the text color that the current visual style gives main-instruction text, through uxtheme,
 * and returns a fixed color when no theme data is available. OpenThemeData is called with no
 * window for the TEXTSTYLE class.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Sollaza.ErrorReporting
{
    internal static class ThemeManager
    {
        const int TEXT_MAININSTRUCTION = 1;
        const int TMT_TEXTCOLOR = 3803;

        // External function prototypes
        [DllImport("uxtheme.dll", EntryPoint = "OpenThemeData",
           ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern System.IntPtr OpenThemeData(System.IntPtr hWnd,
           string classList);

        [DllImport("uxtheme.dll", EntryPoint = "CloseThemeData",
           ExactSpelling = true)]
        private static extern int CloseThemeData(System.IntPtr hTheme);

        [DllImport("uxtheme", EntryPoint = "GetThemeColor", ExactSpelling = true)]
        private static extern int GetThemeColor(System.IntPtr hTheme, int iPartId,
           int iStateId, int iPropId, out COLORREF pColor);

        // Structure for the color value
        private struct COLORREF
        {
            /// <summary>
            /// The three bytes in R, G, B order receive the color value written by GetThemeColor.
            /// </summary>
            public byte R;
            public byte G;
            public byte B;
        }

        public static Color GetMainInstructionColor()
        {
            var hTheme = OpenThemeData(System.IntPtr.Zero, "TEXTSTYLE");
            if (hTheme != System.IntPtr.Zero)
            {
                try
                {
                    COLORREF color;
                    // A zero result means success; any other result falls through to the fixed
                    // color.
                    if (GetThemeColor(hTheme, TEXT_MAININSTRUCTION, 0, TMT_TEXTCOLOR, out color) == 0)
                    {
                        return Color.FromArgb(color.R, color.G, color.B);
                    }
                }
                finally
                {
                    // The handle is released on every path, including the early return.
                    CloseThemeData(hTheme);
                }
            }

            // Used when the theme cannot be opened or the color query fails.
            return Color.FromArgb(0, 0x33, 0x99);
        }
    }
}
