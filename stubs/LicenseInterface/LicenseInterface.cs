// Stand-in for the outside licensing component that LicenseUtil calls; that component can't be had here.
// It always refuses: there is no key, no passing path and no setting that turns the check off.
using System;

namespace LicenseUtil
{
    public static class LicenseInterface
    {
        public static void CheckProduct2()
        {
            throw new InvalidOperationException("No licensing service is available.");
        }
    }
}
