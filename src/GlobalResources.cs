/*
 * Gives every program image as a new empty bitmap of a fixed square size: 16 px for the Mn
 * entries, 48 for the Tr entries, 128 for Display_128x128, and a 32 px icon for Callavia.
 */
using System;
using System.Drawing;

namespace WindowsApplication1
{
    /// <summary>
    /// Grafika programu. Oryginalnych ikon i obrazków brak: każdy element to pusty obrazek zastępczy.
    /// </summary>
    public static class GlobalResources
    {
        public static Image MnNew { get { return Blank(16); } }
        public static Image MnOpen { get { return Blank(16); } }
        public static Image MnSave { get { return Blank(16); } }
        public static Image MnPortOpen { get { return Blank(16); } }
        public static Image MnPortClose { get { return Blank(16); } }
        public static Image MnDownload { get { return Blank(16); } }
        public static Image MnUpload { get { return Blank(16); } }
        public static Image MnHelp { get { return Blank(16); } }
        public static Image MnAbout { get { return Blank(16); } }
        public static Image TrDownload { get { return Blank(48); } }
        public static Image TrUpload { get { return Blank(48); } }
        public static Image TrTimeout { get { return Blank(48); } }
        public static Image Display_128x128 { get { return Blank(128); } }
        /// <summary>
        /// The icon is built from a handle taken from a fresh bitmap, so each read makes both a new
        /// bitmap and a new icon.
        /// </summary>
        public static Icon Callavia { get { return Icon.FromHandle(((Bitmap)Blank(32)).GetHicon()); } }

        static Image Blank(int Size)
        {
            // A new Bitmap starts fully transparent, and every property read allocates its own
            // instance, so no two callers share one.
            return new Bitmap(Size, Size);
        }
    }
}
