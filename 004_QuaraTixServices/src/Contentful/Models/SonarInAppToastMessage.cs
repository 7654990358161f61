/*
 * Contentful deserializes toast entries into this shape. The query filters on IsLive, and the file
 * URL of the linked Image asset becomes the toast image.
 */
using Contentful.Core.Models;
using System.Diagnostics.CodeAnalysis;

namespace QuaraTix.Services.Contentful.Models;

public class SonarInAppToastMessage
{
    public string? Id { get; set; }
    public string? Title { get; set; }
    public string? ShortTitle { get; set; }
    public Asset? Image  { get; set; }
    public string? ButtonText { get; set; }
    public string? ButtonLink { get; set; }
    public bool IsLive { get; set; }
}
