/*
 * Converts both ways between two separate FormFactor enums, the unqualified one used here and the
 * model one under QuaraTix.Models.AudioSettings. Only Headphones and Speakers are mapped; any
 * other value, including an undefined integer cast to the enum, throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace QuaraTix.Interop.Services.Models;
public static class FormFactorExtensions
{
    /// <summary>
    /// The full name is needed because the plain FormFactor here is a different enum.
    /// </summary>
    public static QuaraTix.Models.AudioSettings.FormFactor ToModel(this FormFactor value) => value switch
    {
        FormFactor.Headphones => QuaraTix.Models.AudioSettings.FormFactor.Headphones,
        FormFactor.Speakers => QuaraTix.Models.AudioSettings.FormFactor.Speakers,
        _ => throw new ArgumentOutOfRangeException(nameof(value), value, "invalid form factor")
    };
    public static FormFactor ToInterop(this QuaraTix.Models.AudioSettings.FormFactor value) => value switch
    {
        QuaraTix.Models.AudioSettings.FormFactor.Headphones => FormFactor.Headphones,
        QuaraTix.Models.AudioSettings.FormFactor.Speakers => FormFactor.Speakers,
        _ => throw new ArgumentOutOfRangeException(nameof(value), value, "invalid form factor"),
    };
}
