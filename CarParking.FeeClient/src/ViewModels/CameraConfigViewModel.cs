/*
 * Three small option types each pair a display name with an integer value for the camera set-up
 * choices. ToString returns Name, so a list control without an item template shows the name.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MQTTnet;
using MQTTnet.Protocol;

namespace CarParking.FeeClient.ViewModels;

public sealed class CameraVendorOption
{
    public string Name { get; init; } = "";
    /// <summary>
    /// Value is the integer the choice stands for; Name is only what the operator sees.
    /// </summary>
    public int Value { get; init; }

    public override string ToString() => Name;
}

public sealed class WayTypeOption
{
    public string Name { get; init; } = "";
    public int Value { get; init; }

    public override string ToString() => Name;
}

public sealed class IntNamedOption
{
    public string Name { get; init; } = "";
    public int Value { get; init; }

    public override string ToString() => Name;
}
