/*
 * Loads the ribbon button images from PNG files embedded in the assembly. Each property builds a
 * new Bitmap through GetBitmap every time it is read.
 */
using System.Drawing;

namespace SoldeVan.Properties
{
    /// <summary>
    /// The ribbon buttons' images, embedded as PNG files and loaded from the assembly's manifest.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap HideCallout => GetBitmap(nameof(HideCallout));
        internal static Bitmap ShowCallout => GetBitmap(nameof(ShowCallout));
        internal static Bitmap TrackingOn => GetBitmap(nameof(TrackingOn));
        internal static Bitmap TrackingOff => GetBitmap(nameof(TrackingOff));
        internal static Bitmap CheckBlock => GetBitmap(nameof(CheckBlock));
        internal static Bitmap DivideIcon => GetBitmap(nameof(DivideIcon));
        internal static Bitmap OpenBlockFile => GetBitmap(nameof(OpenBlockFile));
        internal static Bitmap Spec => GetBitmap(nameof(Spec));

        private static Bitmap GetBitmap(string name)
        {
            // The resource name is the prefix, the property name and ".png", so Spec reads
            // SoldeVan.Properties.Spec.png. If no resource has that name, the stream is null and
            // the Bitmap constructor throws.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("SoldeVan.Properties." + name + ".png"));
        }
    }
}
