/*
 * Turns one car row into display-ready text for a card window. The constructor resolves every
 * localized caption once, reduces each row value to trimmed text or the shared dash, and derives
 * visibility flags and a status summary. The period and summary helpers share the dash rules of
 * DisplayOrDash and IsDash. The window supplies CopyTextAsync and listens for CloseRequested, and
 * the copy command is enabled only while the plate is not a dash.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

public partial class CarCardViewModel : ViewModelBase
{
    private readonly ILocalizationService _loc;

    /// <summary>
    /// Used only as a multiplier: a valid card with more than 28 days left shows just its end date
    /// instead of a day count.
    /// </summary>
    private const int ExpiringSoonDays = 7;

    [ObservableProperty]
    private string _windowTitle = "";

    [ObservableProperty]
    private string _closeButtonText = "";

    [ObservableProperty]
    private string _copyPlateButtonText = "";

    [ObservableProperty]
    private string _sectionOwner = "";

    [ObservableProperty]
    private string _sectionContract = "";

    [ObservableProperty]
    private string _sectionRemark = "";

    [ObservableProperty]
    private string _labelName = "";

    [ObservableProperty]
    private string _labelPhone = "";

    [ObservableProperty]
    private string _labelPeriod = "";

    [ObservableProperty]
    private string _labelBalance = "";

    [ObservableProperty]
    private string _valuePlate = "";

    [ObservableProperty]
    private string _valueType = "";

    [ObservableProperty]
    private string _valueName = "";

    [ObservableProperty]
    private string _valuePhone = "";

    [ObservableProperty]
    private string _valuePeriod = "";

    [ObservableProperty]
    private string _valueBalance = "";

    [ObservableProperty]
    private string _valueRemark = "";

    [ObservableProperty]
    private string _valueStatus = "";

    [ObservableProperty]
    private string _summaryText = "";

    [ObservableProperty]
    private bool _hasType;

    [ObservableProperty]
    private bool _hasRemark;

    [ObservableProperty]
    private bool _canCopyPlate;

    [ObservableProperty]
    private bool _hasBalance;

    [ObservableProperty]
    private bool _isBlacklist;

    [ObservableProperty]
    private bool _isExpired;

    [ObservableProperty]
    private bool _isExpiring;

    [ObservableProperty]
    private bool _isValid;

    /// <summary>
    /// True when none of the four status flags is set.
    /// </summary>
    [ObservableProperty]
    private bool _isUnknownStatus;

    /// <summary>由視窗注入的複製實作。</summary>
    public Func<string, Task>? CopyTextAsync { get; set; }

    /// <summary>請求關閉卡片視窗。</summary>
    public event EventHandler? CloseRequested;

    public CarCardViewModel(ILocalizationService loc, CarRowDto row)
    {
        _loc = loc;

        // Fetched once so that every placeholder and every IsDash comparison uses the same
        // localized dash text.
        var dash = _loc["Common.Dash"];

        WindowTitle = _loc["Cars.CardTitle"];
        CloseButtonText = _loc["Common.Close"];
        CopyPlateButtonText = _loc["Cars.CopyPlate"];
        SectionOwner = _loc["Cars.SectionOwner"];
        SectionContract = _loc["Cars.SectionContract"];
        SectionRemark = _loc["Cars.SectionRemark"];

        LabelName = _loc["Cars.ColName"];
        LabelPhone = _loc["Cars.ColPhone"];
        LabelPeriod = _loc["Cars.ColPeriod"];
        LabelBalance = _loc["Cars.ColBalance"];

        ValuePlate = DisplayOrDash(row.CarNo, dash);
        // Type and remark fall back to an empty string rather than the dash, so HasType and
        // HasRemark can hide those sections.
        ValueType = (row.CardName ?? "").Trim();
        HasType = !string.IsNullOrWhiteSpace(ValueType);

        ValueName = DisplayOrDash(row.TrueName, dash);
        ValuePhone = DisplayOrDash(row.Phone, dash);
        // Only a non-blank balance is passed to MoneyFormat.Format; a blank one shows the dash.
        ValueBalance = string.IsNullOrWhiteSpace(row.Balance)
            ? dash
            : MoneyFormat.Format(row.Balance);

        ValueRemark = (row.Remark ?? "").Trim();
        HasRemark = !string.IsNullOrWhiteSpace(ValueRemark);

        ValueStatus = string.IsNullOrWhiteSpace(row.ValidityText) ? dash : row.ValidityText.Trim();
        ValuePeriod = BuildPeriod(row.StartDate, row.EndDate, dash);
        // Must run after ValueStatus is set, because an expired row without a parseable end date
        // returns ValueStatus as its summary.
        SummaryText = BuildSummary(row, dash);

        // Setting this raises OnCanCopyPlateChanged, which refreshes the copy command's enabled
        // state.
        CanCopyPlate = !IsDash(ValuePlate, dash);
        HasBalance = row.HasBalance;

        IsBlacklist = row.IsBlacklist;
        IsExpired = row.IsExpired;
        IsExpiring = row.IsExpiring;
        IsValid = row.IsValid;
        IsUnknownStatus = !IsBlacklist && !IsExpired && !IsExpiring && !IsValid;
    }

    partial void OnCanCopyPlateChanged(bool value)
        => CopyPlateCommand.NotifyCanExecuteChanged();

    [RelayCommand]
    private void Close()
        => CloseRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand(CanExecute = nameof(CanCopyPlate))]
    private async Task CopyPlateAsync()
    {
        // The guard is repeated because the command can be run directly, and it makes the call a
        // no-op when the window never set CopyTextAsync.
        if (CopyTextAsync is null || !CanCopyPlate)
            return;

        // ConfigureAwait(true) resumes on the captured context, normally the UI thread.
        await CopyTextAsync(ValuePlate).ConfigureAwait(true);
    }

    /// <summary>
    /// The checks run in a fixed order: blacklist first, then expired, expiring and valid, then the
    /// raw validity text, and finally the dash.
    /// </summary>
    private string BuildSummary(CarRowDto row, string dash)
    {
        if (row.IsBlacklist)
            return _loc["Cars.SummaryBlacklist"];

        var endText = DisplayOrDash(row.EndDate, dash);
        var hasEnd = TryParseDate(row.EndDate, out var endDate);

        if (row.IsExpired)
        {
            if (hasEnd)
            {
                // If the end date was 3 days ago, days is 3 and the day-count text is used. An end
                // date of today or later is clamped to 0 and gives the plain expired text.
                var days = Math.Max(0, (DateTime.Today - endDate.Date).Days);
                if (days <= 0)
                    return _loc.Format("Cars.SummaryExpired", endText);
                return _loc.Format("Cars.SummaryExpiredDays", days, endText);
            }
            return ValueStatus;
        }

        // An expiring row without a parseable end date falls through to the valid check and the
        // later fallbacks.
        if (row.IsExpiring && hasEnd)
        {
            var days = Math.Max(0, (endDate.Date - DateTime.Today).Days);
            return _loc.Format("Cars.SummaryExpiring", days, endText);
        }

        // A ValidityKind of "valid", in any letter case, counts as valid even when IsValid is
        // false.
        if (row.IsValid || string.Equals(row.ValidityKind, "valid", StringComparison.OrdinalIgnoreCase))
        {
            if (row.IsStoredValue)
                return _loc["Cars.SummaryValid"];

            if (hasEnd)
            {
                var days = Math.Max(0, (endDate.Date - DateTime.Today).Days);
                // With 28 days left the summary shows the day count; with 29 it shows only the end
                // date.
                if (days > ExpiringSoonDays * 4)
                    return _loc.Format("Cars.SummaryValidUntil", endText);
                return _loc.Format("Cars.SummaryValidDays", days, endText);
            }

            return _loc["Cars.SummaryValid"];
        }

        if (!string.IsNullOrWhiteSpace(row.ValidityText))
            return row.ValidityText.Trim();

        return dash;
    }

    /// <summary>
    /// When only one date is known, that date is shown alone without the range format.
    /// </summary>
    private string BuildPeriod(string? start, string? end, string dash)
    {
        var startText = DisplayOrDash(start, dash);
        var endText = DisplayOrDash(end, dash);

        if (IsDash(startText, dash) && IsDash(endText, dash))
            return dash;
        if (IsDash(startText, dash))
            return endText;
        if (IsDash(endText, dash))
            return startText;

        return _loc.Format("Cars.PeriodRange", startText, endText);
    }

    private static string DisplayOrDash(string? value, string dash)
    {
        if (string.IsNullOrWhiteSpace(value))
            return dash;
        var t = value.Trim();
        return IsDash(t, dash) ? dash : t;
    }

    /// <summary>
    /// Blank text, the localized dash and three literal dash forms all count as empty, so
    /// placeholder values in the source data are never shown as real values.
    /// </summary>
    private static bool IsDash(string? value, string dash)
        => string.IsNullOrWhiteSpace(value)
           || value == dash
           || value == "—"
           || value == "-"
           || value == "--";

    private static bool TryParseDate(string? text, out DateTime date)
    {
        date = default;
        // The same dash literals are rejected before parsing, and DateTime.TryParse reads the
        // remaining text with the current culture.
        if (string.IsNullOrWhiteSpace(text) || text == "—" || text == "-" || text == "--")
            return false;
        return DateTime.TryParse(text, out date);
    }
}
