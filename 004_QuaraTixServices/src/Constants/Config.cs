/*
 * Holds default image file names for a preset and for each device role, plus a fixed preset id
 * that is parsed from its string when the static fields are first initialized.
 */
using System;

namespace QuaraTix.Services.Constants;

public static class Config
{
    public static readonly string DefaultPresetImage = "sonar.svg";
    public static readonly string DefaultGameImage = "8.svg";
    public static readonly string DefaultChatRenderImage = "30.svg";
    public static readonly string DefaultChatCaptureImage = "23.svg";
    public static readonly string DefaultMediaImage = "14.svg";
    public static readonly string DefaultAuxImage = "15.svg";

    public static readonly Guid GameDefaultPresetId =
        new("bff7e90b-03db-49ea-bf29-10a909825c0d");
}
