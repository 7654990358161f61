namespace Microsoft.CodeAnalysis;

/// <summary>
///     Indicates that the attributed type was injected by a source generator.
/// </summary>
#pragma warning disable SA1649 // File name should match first type name
internal sealed class EmbeddedAttribute : global::System.Attribute
{
}
