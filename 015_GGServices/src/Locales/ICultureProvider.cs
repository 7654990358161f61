/*
 * Exposes an installed UI CultureInfo through an interface property rather than the static
 * CultureInfo.InstalledUICulture.
 */
using System.Globalization;

namespace GG.Services.Locales
{
    public interface ICultureProvider
    {
        CultureInfo InstalledUICulture { get; }
    }
}
