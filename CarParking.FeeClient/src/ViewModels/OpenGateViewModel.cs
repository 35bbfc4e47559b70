/*
 * Drives the manual gate-open dialog. The constructor fixes the lane title, plate and formatted
 * amount. LoadAsync then fills the reason list from the fee API, falling back to a single manual
 * reason if the call fails. Each action command goes through Select, which records a numeric type
 * and raises CloseRequested. Cancel raises the same event but leaves SelectedType null, so the
 * listener can tell a cancel from a chosen action. When a reason is required, Select will not
 * close until one is picked.
 */
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace CarParking.FeeClient.ViewModels;

/// <summary>开闸上报原因</summary>
public partial class OpenGateViewModel : ViewModelBase
{
    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;
    private readonly ParkUiSettings _parkUi;
    private readonly int _wayId;

    public ObservableCollection<string> Reasons { get; } = new();

    [ObservableProperty]
    private string _plateLabel = "";

    [ObservableProperty]
    private string _waitPayLabel = "";

    [ObservableProperty]
    private string _reasonLabel = "";

    [ObservableProperty]
    private string _remarkLabel = "";

    [ObservableProperty]
    private string _remarkWatermark = "";

    [ObservableProperty]
    private string _freeButtonText = "";

    [ObservableProperty]
    private string _cashButtonText = "";

    [ObservableProperty]
    private string _posButtonText = "";

    [ObservableProperty]
    private string _arrearButtonText = "";

    [ObservableProperty]
    private string _okButtonText = "";

    [ObservableProperty]
    private string _cancelButtonText = "";

    [ObservableProperty]
    private string? _selectedReason;

    [ObservableProperty]
    private string _remark = "";

    [ObservableProperty]
    private string _statusText = "";

    [ObservableProperty]
    private bool _isBusy;

    public OpenGateViewModel(
        IFeeApiClient api,
        ILocalizationService loc,
        ParkUiSettings parkUi,
        int wayId,
        string wayName,
        string carNo = "",
        decimal amountWaitPay = 0m)
    {
        _api = api;
        _loc = loc;
        _parkUi = parkUi;
        _wayId = wayId;
        Title = _loc.Format("OpenGate.Title", wayName);
        // A blank or whitespace-only plate is shown as the localized dash instead.
        CarNo = string.IsNullOrWhiteSpace(carNo) ? _loc["Common.Dash"] : carNo;
        AmountWaitPay = amountWaitPay;
        // An amount of 12.5 gives "12.50". HasAmount is true only when the amount is strictly
        // positive, so zero or negative amounts get the simple confirm button instead of the
        // charge actions.
        AmountText = amountWaitPay.ToString("0.00");
        AmountDisplayText = FeeCurrency.FormatWithUnit(AmountText);
        HasAmount = amountWaitPay > 0;
        RequireReason = parkUi.RequireOpenReason;
        ShowReasonSection = true;
        RefreshLabels();
    }

    public string Title { get; }
    public string CarNo { get; }
    public decimal AmountWaitPay { get; }
    public string AmountText { get; }
    public string AmountDisplayText { get; }
    public bool HasAmount { get; }

    /// <summary>有待缴款：免费/现金/POS/挂账</summary>
    public bool ShowChargeActions => HasAmount;

    /// <summary>无待缴款：简版「确认开闸」</summary>
    public bool ShowSimpleConfirm => !HasAmount;

    public bool RequireReason { get; }
    public bool ShowReasonSection { get; }

    /// <summary>
    /// Stays null until Select succeeds. Confirm and Free set 0, Arrear sets 1 and Cash sets 2.
    /// </summary>
    public int? SelectedType { get; private set; }

    public event EventHandler? CloseRequested;

    private void RefreshLabels()
    {
        PlateLabel = _loc["Way.Plate"];
        WaitPayLabel = _loc["OpenGate.WaitPay"];
        ReasonLabel = RequireReason ? _loc["OpenGate.ReasonRequired"] : _loc["OpenGate.Reason"];
        RemarkLabel = _loc["Way.Remark"];
        RemarkWatermark = _loc["OpenGate.RemarkWatermark"];
        FreeButtonText = _loc["Detail.FreePass"];
        CashButtonText = _loc["OpenGate.Cash"];
        PosButtonText = _loc["OpenGate.Pos"];
        ArrearButtonText = _loc["OpenGate.Arrear"];
        OkButtonText = _loc["Common.Ok"];
        CancelButtonText = _loc["Common.Cancel"];
    }

    public async Task LoadAsync()
    {
        // ConfigureAwait(true) resumes on the captured context, because the code after it changes
        // the bound Reasons collection and properties.
        var (ok, message, reasons) = await _api.GetOpenReasonsAsync(_wayId).ConfigureAwait(true);
        Reasons.Clear();
        if (ok)
        {
            foreach (var r in reasons)
                Reasons.Add(r);
            // When a reason is required, nothing is preselected, so the operator must choose one.
            // Otherwise the first reason is preselected, or null if the API returned none.
            SelectedReason = RequireReason ? null : Reasons.FirstOrDefault();
        }
        else
        {
            Reasons.Add(_loc["OpenGate.ManualReason"]);
            // Indexing is sound here because one item was just added.
            SelectedReason = RequireReason ? null : Reasons[0];
            StatusText = message;
        }

        // In the required case, this tip replaces any failure message set above.
        if (RequireReason)
            StatusText = _loc["OpenGate.ReasonRequiredTip"];
    }

    [RelayCommand]
    private void Confirm() => Select(0);

    [RelayCommand]
    private void Free() => Select(0);

    [RelayCommand]
    private void Cash() => Select(2);

    [RelayCommand]
    private void Arrear() => Select(1);

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(this, EventArgs.Empty);

    private void Select(int type)
    {
        // A whitespace-only reason counts as missing, so the dialog stays open and only the tip is
        // shown.
        if (RequireReason && string.IsNullOrWhiteSpace(SelectedReason))
        {
            StatusText = _loc["OpenGate.ReasonRequiredTip"];
            return;
        }

        SelectedType = type;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
