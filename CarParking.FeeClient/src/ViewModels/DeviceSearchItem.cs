/*
 * Holds one immutable row per found device, which must be built with every required value set, and
 * filter options that show by name.
 */
using CarParking.Service.Service.Search.Model;

namespace CarParking.FeeClient.ViewModels;

public sealed class DeviceSearchItem
{
    public required CameraModel Source { get; init; }
    public required string Type { get; init; }
    public required string KindKey { get; init; }
    public required string KindText { get; init; }
    public required string Ip { get; init; }
    public required int Port { get; init; }
    public required string SerialNo { get; init; }
    public required string BoundText { get; init; }
    public bool IsOccupied { get; init; }
    /// <summary>
    /// Defaults to empty rather than null when left unset.
    /// </summary>
    public string OccupiedLaneName { get; init; } = "";
    public bool IsAndroidCard { get; init; }
}

public sealed class DeviceSearchFilterOption
{
    public string Id { get; init; } = "all";
    public string Name { get; init; } = "";

    /// <summary>
    /// Returns Name, so a list that shows an item's text shows the option's name.
    /// </summary>
    public override string ToString() => Name;
}
