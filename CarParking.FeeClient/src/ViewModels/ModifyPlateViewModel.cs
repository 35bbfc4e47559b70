/*
 * Loads the lane's current entry record and the card type list in parallel, fills the plate and
 * card selection, then sends the edited values back through the fee API. LoadAsync must finish
 * first, because only a successful context load sets CanSave and the entry id that SaveAsync uses.
 * The dialog listens for CloseRequested and reads Saved to learn whether the change was stored.
 */
using System.Collections.ObjectModel;
using CarParking.Comm.Helper;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

public partial class ModifyPlateViewModel : ViewModelBase
{
    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;
    private readonly int _wayId;
    [ObservableProperty] private ObservableCollection<IdNameDto> _cards = new();
    [ObservableProperty] private IdNameDto? _selectedCard;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _windowTitle = "";
    [ObservableProperty] private string _plateLabel = "";
    [ObservableProperty] private string _carTypeLabel = "";
    [ObservableProperty] private string _cancelButtonText = "";
    [ObservableProperty] private string _okButtonText = "";
    [ObservableProperty] private string _carNo = "";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private bool _canSave;

    /// <summary>查询到的入场记录 Id，供 Modify 接口使用。</summary>
    private int _parkingInId;

    public ModifyPlateViewModel(IFeeApiClient api, ILocalizationService loc, int wayId)
    {
        _api = api;
        _loc = loc;
        _wayId = wayId;
        // Within this class only the constructor calls RefreshLabels, so labels keep the language
        // active at construction.
        RefreshLabels();
    }

    /// <summary>是否已点击确定（供对话框读取）。</summary>
    public bool Saved { get; private set; }

    public event EventHandler? CloseRequested;

    private void RefreshLabels()
    {
        WindowTitle = _loc["ModifyPlate.Title"];
        PlateLabel = _loc["Way.Plate"];
        CarTypeLabel = _loc["Way.CarType"];
        CancelButtonText = _loc["Common.Cancel"];
        OkButtonText = _loc["Common.Ok"];
    }

    public async Task LoadAsync()
    {
        var ctxTask = _api.GetModifyContextAsync(_wayId);
        var cardsTask = _api.GetCardTypesAsync();
        // Awaiting WhenAll first means the awaits below just read finished results;
        // ConfigureAwait(true) keeps the property updates on the UI context.
        await Task.WhenAll(ctxTask, cardsTask).ConfigureAwait(true);

        var (cardsOk, cardsMsg, cardList) = await cardsTask.ConfigureAwait(true);
        // Cards are applied before the context so the context's CardNo can be matched below. Any
        // card error placed in StatusText here is overwritten if the context load fails.
        ApplyCardTypes(cardsOk, cardsMsg, cardList);

        var (ok, message, ctx) = await ctxTask.ConfigureAwait(true);
        if (!ok || ctx is null)
        {
            StatusText = LocalizeApiMessage(message, "ModifyPlate.NotFound");
            CanSave = false;
            return;
        }

        _parkingInId = ctx.ParkingInId;
        // The server's plateless marker is shown as the localized label; PlateForApi turns that
        // label back into the marker on save.
        CarNo = PlateNoHelper.IsNoPlate(ctx.CarNo) ? _loc["Way.NoPlate"] : ctx.CarNo;
        CanSave = true;
        // If CardNo is 3 and no card has Id 3, the first card is chosen; with an empty list
        // SelectedCard becomes null and SaveAsync sends 0.
        SelectedCard = Cards.FirstOrDefault(c => c.Id == ctx.CardNo) ?? Cards.FirstOrDefault();
    }

    private void ApplyCardTypes(bool ok, string message, IReadOnlyList<IdNameDto> cardList)
    {
        var cards = new ObservableCollection<IdNameDto>();

        if (ok)
        {
            foreach (var card in cardList)
            {
                if (card is null)
                    continue;
                // Cards whose Name is blank take their CardName, so the list always shows some
                // text when either field has one.
                if (string.IsNullOrWhiteSpace(card.Name) && !string.IsNullOrWhiteSpace(card.CardName))
                    card.Name = card.CardName!;
                cards.Add(card);
            }
        }
        else if (!string.IsNullOrWhiteSpace(message) && string.IsNullOrWhiteSpace(StatusText))
        {
            StatusText = message;
        }

        // A new collection replaces the old one, raising a single change notification.
        Cards = cards;
        SelectedCard = Cards.FirstOrDefault();
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Blocks a second submit while a request is in flight, and any save before a successful
        // load.
        if (!CanSave || IsBusy)
            return;

        IsBusy = true;
        try
        {
            var carTypeId = SelectedCard?.Id ?? 0;
            var carNo = PlateForApi(CarNo);
            var result = await _api.ModifyAsync(_wayId, _parkingInId, carNo, carTypeId).ConfigureAwait(true);
            StatusText = LocalizeApiMessage(
                result.Message,
                result.Status ? "ModifyPlate.SaveOk" : "ModifyPlate.SaveFail");

            if (result.Status)
            {
                Saved = true;
                // Saved is set before the event, so a handler closing the dialog reads true.
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
        }
        finally
        {
            // Busy is cleared even when ModifyAsync throws; the exception still propagates to the
            // caller.
            IsBusy = false;
        }
    }

    /// <summary>无牌车须按接口要求传 「无牌车」，勿传「(无牌车)」。</summary>
    private string PlateForApi(string? input)
    {
        var trimmed = (input ?? "").Trim();
        // The case-insensitive match against the localized label lets an untouched plateless entry
        // go out as the marker.
        if (PlateNoHelper.IsNoPlate(trimmed) || string.Equals(trimmed, _loc["Way.NoPlate"], StringComparison.OrdinalIgnoreCase))
            return "无牌车";
        return trimmed;
    }

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(this, EventArgs.Empty);

    private string LocalizeApiMessage(string? message, string fallbackKey)
    {
        if (string.IsNullOrWhiteSpace(message))
            return _loc[fallbackKey];

        // Known server texts map to localized keys; any other text is returned exactly as
        // received, untrimmed.
        return message.Trim() switch
        {
            "没有找到车牌" or "没找到车牌" => _loc["ModifyPlate.NotFound"],
            "车道不存在" or "车辆不存在" => _loc["ModifyPlate.WayNotFound"],
            "车牌不能为空" => _loc["ModifyPlate.PlateRequired"],
            "数据保存成功" => _loc["ModifyPlate.SaveOk"],
            "车牌修改失败" => _loc["ModifyPlate.SaveFail"],
            _ => message
        };
    }
}
