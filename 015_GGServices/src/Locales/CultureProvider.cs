using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace GG.Services.Locales;

/// <summary>
/// wrapper around the culture provider
/// </summary>
[ExcludeFromCodeCoverage]
public class CultureProvider : ICultureProvider
{
    /// <summary>
    /// Wraps a static so the system culture can be replaced in tests.
    /// </summary>
    public CultureInfo InstalledUICulture => CultureInfo.InstalledUICulture;
}
