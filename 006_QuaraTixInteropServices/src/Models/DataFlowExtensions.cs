/*
 * Converts the app's device data flow enum to and from NAudio's DataFlow, and to the interop
 * EDataFlow, handling only the render and capture directions in each mapping.
 */
using System;
using System.Globalization;
using DataFlow = NAudio.CoreAudioApi.DataFlow;
using EDataFlow = QuaraTix.Interop.Services.MMDeviceAPI.EDataFlow;
using DeviceDataFlow = QuaraTix.Models.AudioSettings.DeviceDataFlow;

namespace QuaraTix.Interop.Services.Models;

public static class DataFlowExtensions
{
    public static DataFlow ToDataFlow(this DeviceDataFlow deviceDataFlow) =>
        deviceDataFlow switch
        {
            DeviceDataFlow.Render => DataFlow.Render,
            DeviceDataFlow.Capture => DataFlow.Capture,
            _ => throw new ArgumentException(
                string.Format(CultureInfo.InvariantCulture, $"Unknown device data flow {deviceDataFlow}")
            ),
        };

    public static DeviceDataFlow ToDeviceDataFlow(this DataFlow dataFlow) =>
        dataFlow switch
        {
            DataFlow.Render => DeviceDataFlow.Render,
            DataFlow.Capture => DeviceDataFlow.Capture,
            _ => throw new ArgumentException($"unknown {nameof(dataFlow)} with value {dataFlow}"),
        };

    /// <summary>
    /// Targets the interop EDataFlow instead of NAudio's type, and members are matched by name, so
    /// the result does not depend on the two enums sharing numeric values.
    /// </summary>
    public static EDataFlow ToMMDeviceDataFlow(this DeviceDataFlow dataFlow) =>
        dataFlow switch
        {
            DeviceDataFlow.Render => EDataFlow.ERender,
            DeviceDataFlow.Capture => EDataFlow.ECapture,
            _ => throw new ArgumentException($"unknown {nameof(dataFlow)} with value {dataFlow}"),
        };
}
