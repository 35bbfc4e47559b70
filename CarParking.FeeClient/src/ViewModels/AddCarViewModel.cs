/*
 * View model for a dialog that registers a parked vehicle by hand. The constructor copies the
 * supplied lanes, selects the first one, pre-fills the entry time and sets the label text.
 * LoadAsync fetches the vehicle categories. SaveAsync checks the input, sends the record, and on
 * success sets Saved and raises CloseRequested. Cancel raises the same event with Saved left
 * false, so the listener tells the two outcomes apart by reading Saved.
 */
using System.Collections.ObjectModel;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

/// <summary>手工添加在场车辆：录入车牌、车型、出入口与进场时间。</summary>
public partial class AddCarViewModel : ViewModelBase
{
    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;

    public ObservableCollection<WayInfo> Ways { get; } = new();

    /// <summary>
    /// LoadAsync swaps in a new collection instead of changing this one, so the generated setter
    /// notifies bindings of the change.
    /// </summary>
    [ObservableProperty] private ObservableCollection<IdNameDto> _cards = new();

    /// <summary>窗口标题。</summary>
    [ObservableProperty] private string _windowTitle = "";
    /// <summary>车牌标签 / 出入口标签 / 车型标签 / 进场时间标签（随当前语言刷新）。</summary>
    [ObservableProperty] private string _plateLabel = "";
    [ObservableProperty] private string _wayLabel = "";
    [ObservableProperty] private string _carTypeLabel = "";
    [ObservableProperty] private string _inTimeLabel = "";
    /// <summary>取消 / 保存 按钮文案。</summary>
    [ObservableProperty] private string _cancelButtonText = "";
    [ObservableProperty] private string _saveButtonText = "";

    [ObservableProperty] private WayInfo? _selectedWay;
    [ObservableProperty] private IdNameDto? _selectedCard;
    [ObservableProperty] private string _carNo = "";
    [ObservableProperty] private string _inTimeText = "";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private bool _isBusy;

    public AddCarViewModel(IFeeApiClient api, ILocalizationService loc, IEnumerable<WayInfo> ways)
    {
        _api = api;
        _loc = loc;
        foreach (var w in ways) Ways.Add(w);
        // Stays null when no lanes are given, and SaveAsync then refuses to save.
        SelectedWay = Ways.FirstOrDefault();
        // Kept as text and passed to AddCarAsync as-is, so whatever the operator types is never
        // parsed here.
        InTimeText = CultureDateTime.NowDateTime();
        RefreshLabels();
    }

    public bool Saved { get; private set; }

    public event EventHandler? CloseRequested;

    private void RefreshLabels()
    {
        WindowTitle = _loc["AddCar.Title"];
        PlateLabel = _loc["Way.Plate"];
        WayLabel = _loc["AddCar.Way"];
        CarTypeLabel = _loc["Way.CarType"];
        InTimeLabel = _loc["Detail.InTime"];
        CancelButtonText = _loc["Common.Cancel"];
        SaveButtonText = _loc["Common.Save"];
    }

    /// <summary>
    /// Until this finishes, Cards is empty and SelectedCard is null, so a save in the meantime
    /// sends category id 0.
    /// </summary>
    public async Task LoadAsync()
    {
        var (ok, msg, data) = await _api.GetCardTypesAsync();
        var list = new ObservableCollection<IdNameDto>();
        if (ok)
        {
            foreach (var d in data)
            {
                if (d == null) continue;
                // A blank Name is filled from CardName, so a record with Name "" and CardName
                // "Monthly" shows "Monthly".
                if (string.IsNullOrWhiteSpace(d.Name) && !string.IsNullOrWhiteSpace(d.CardName))
                    d.Name = d.CardName;
                list.Add(d);
            }
        }
        else if (!string.IsNullOrWhiteSpace(msg))
        {
            StatusText = msg;
        }

        // When the call fails, the list assigned here is empty, which clears any earlier
        // categories.
        Cards = list;
        SelectedCard = Cards.FirstOrDefault();
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (SelectedWay == null || string.IsNullOrWhiteSpace(CarNo))
        {
            StatusText = _loc["AddCar.NeedPlateAndWay"];
            return;
        }
        IsBusy = true;
        try
        {
            // The plate is trimmed, so " AB123 " is sent as "AB123". With no category selected, 0
            // is sent.
            var r = await _api.AddCarAsync(CarNo.Trim(), SelectedCard?.Id ?? 0, InTimeText, SelectedWay.Id);
            // The server message is shown whether the save succeeds or fails.
            StatusText = r.Message;
            if (r.Status)
            {
                Saved = true;
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
        }
        finally
        {
            // Runs even if AddCarAsync throws, so the busy flag is cleared while the exception
            // still reaches the caller.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(this, EventArgs.Empty);
}
