/*
 * Rows of the main window's lane detail: a plate read in the OCR history and an entry in the
 * events list. An OCR row is observable because its thumbnail arrives after the row is shown and
 * its highlight follows the evidence selection.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CarParking.FeeClient.Models;

/// <summary>识别记录行。</summary>
public sealed partial class WayOcrRecordItem : ObservableObject
{
    public string CarNo { get; set; } = "";
    public string Card { get; set; } = "";
    public string Time { get; set; } = "";
    public string ImagePath { get; set; } = "";

    [ObservableProperty] private Bitmap? _image;
    [ObservableProperty] private bool _isSelected;
}

/// <summary>事件记录行。</summary>
public sealed class WayEventItem
{
    public string Time { get; set; } = "";
    public string FullTime { get; set; } = "";
    public string Title { get; set; } = "";
    public string Desc { get; set; } = "";
    public string OrderId { get; set; } = "";
}
