/*
 * Looks up the license check on LicenseInterface by reflection, calls it, and shows a message if
 * that throws.
 */
using System;
using System.Windows.Forms;

namespace LicenseUtil {
    enum ProductVersion {
        PowerSurfacing,
        PowerSurfacingRetopo,
        PowerSurfacingPro
    }

    class Program {
        static void Main(string[] args) {
            try {
                Type inter = typeof(LicenseInterface);
                var prod = inter.GetMethod("CheckProduct2");
                // If no public method with this name exists, the program exits without any check
                // or message.
                if (prod != null) {
                    prod.Invoke(null, null);
                }
            }
            catch (Exception) {
                MessageBox.Show("Failed to run Power Surfacing licensing.");
            }
        }
    }
}
