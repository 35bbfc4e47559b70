/*
 * Backs the shift-summary window. It fills localized labels and placeholder values, then loads the
 * current shift from the fee API. It can print the shown rows or end the shift. `LoadAsync` stores
 * the loaded record in `_work`, and `PrintAsync` reads it, so printing does nothing useful until a
 * load has succeeded. Both a successful work-off and `Close` raise `CloseRequested`, and
 * `WorkedOff` tells the owner which of the two happened.
 */
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

public partial class WorkInfoViewModel : ViewModelBase
{
    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;
    private readonly ParkUiSettings _parkUi;

    [ObservableProperty] private string _windowTitle = "";
    [ObservableProperty] private string _printButtonText = "";
    [ObservableProperty] private string _workOffButtonText = "";
    [ObservableProperty] private string _closeButtonText = "";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _hasData;
    [ObservableProperty] private string _emptyMessage = "";

    [ObservableProperty] private string _labelUser = "";
    [ObservableProperty] private string _labelStart = "";
    [ObservableProperty] private string _labelEnd = "";
    [ObservableProperty] private string _labelIn = "";
    [ObservableProperty] private string _labelOut = "";
    [ObservableProperty] private string _labelAb = "";
    [ObservableProperty] private string _labelArrears = "";
    [ObservableProperty] private string _labelCash = "";
    [ObservableProperty] private string _labelEpay = "";
    [ObservableProperty] private string _labelTotal = "";

    /// <summary>
    /// Every value starts as a dash, so the window shows placeholders until `LoadAsync` fills them
    /// in or `ClearValues` resets them.
    /// </summary>
    [ObservableProperty] private string _valueUser = "—";
    [ObservableProperty] private string _valueStart = "—";
    [ObservableProperty] private string _valueEnd = "—";
    [ObservableProperty] private string _valueIn = "—";
    [ObservableProperty] private string _valueOut = "—";
    [ObservableProperty] private string _valueAb = "—";
    [ObservableProperty] private string _valueArrears = "—";
    [ObservableProperty] private string _valueCash = "—";
    [ObservableProperty] private string _valueEpay = "—";
    [ObservableProperty] private string _valueTotal = "—";

    /// <summary>
    /// Holds the last successful load and is null after a failed one; `PrintAsync` refuses to print
    /// while it is null.
    /// </summary>
    private WorkInfoDto? _work;

    public WorkInfoViewModel(IFeeApiClient api, ILocalizationService loc, ParkUiSettings parkUi)
    {
        _api = api;
        _loc = loc;
        _parkUi = parkUi;
        // Read once here, so a later change to the setting does not affect this instance; it
        // decides whether the cash, e-pay and total rows get printed.
        ShowIncome = parkUi.ShowIncome;
        EmptyMessage = _loc["Common.Loading"];
        // This is the only place the labels are filled, so every label text is fixed for the
        // instance's lifetime.
        RefreshLabels();
    }

    /// <summary>
    /// The view supplies this; it gets a title and a message and returns true to go ahead. When it
    /// is not set, printing goes ahead without asking.
    /// </summary>
    public Func<string, string, Task<bool>>? ConfirmPrintAsync { get; set; }
    public bool ShowIncome { get; }
    /// <summary>
    /// Set only after the server accepts the work-off, so the owner can tell that apart from a
    /// plain `Close`, which raises the same event.
    /// </summary>
    public bool WorkedOff { get; private set; }

    public event EventHandler? CloseRequested;

    private void RefreshLabels()
    {
        WindowTitle = _loc["WorkInfo.Title"];
        PrintButtonText = _loc["WorkInfo.Print"];
        WorkOffButtonText = _loc["WorkInfo.WorkOff"];
        CloseButtonText = _loc["Common.Close"];

        LabelUser = _loc["WorkInfo.LabelUser"];
        LabelStart = _loc["WorkInfo.LabelStart"];
        LabelEnd = _loc["WorkInfo.LabelEnd"];
        LabelIn = _loc["WorkInfo.LabelIn"];
        LabelOut = _loc["WorkInfo.LabelOut"];
        LabelAb = _loc["WorkInfo.LabelAb"];
        LabelArrears = _loc["WorkInfo.LabelArrears"];
        LabelCash = _loc["WorkInfo.LabelCash"];
        LabelEpay = _loc["WorkInfo.LabelEpay"];
        LabelTotal = _loc["WorkInfo.LabelTotal"];
    }

    public async Task LoadAsync()
    {
        // `ConfigureAwait(true)` resumes on the caller's context, so the property setters below
        // raise their change notifications there.
        var (ok, message, data) = await _api.GetWorkDetailAsync().ConfigureAwait(true);
        if (!ok || data == null)
        {
            _work = null;
            HasData = false;
            // A non-blank message from the server is shown as it is; otherwise the localized
            // no-data text is used.
            EmptyMessage = string.IsNullOrWhiteSpace(message) ? _loc["WorkInfo.NoData"] : message;
            ClearValues();
            return;
        }

        _work = data;
        HasData = true;
        EmptyMessage = "";

        ValueUser = string.IsNullOrWhiteSpace(data.UserName) ? "—" : data.UserName;
        var start = CultureDateTime.FormatUnixOrText(data.StartDate, data.StartDateName);
        ValueStart = string.IsNullOrWhiteSpace(start) ? "—" : start;
        // `IsFinished` 0 means the shift is still running, so the end shows the current time; any
        // other value shows the recorded end, or a dash.
        ValueEnd = data.IsFinished == 0
            ? CultureDateTime.NowDateTime()
            : FormatFinishedEnd(data);
        ValueIn = data.InCar.ToString();
        ValueOut = data.OutCar.ToString();
        ValueAb = data.AbCar.ToString();
        ValueArrears = data.ArrearsCar.ToString();
        // The "0.00" format always gives two decimals, for example 12.5 becomes "12.50", using the
        // current culture's decimal separator.
        ValueCash = data.CashFee.ToString("0.00");
        ValueEpay = data.PhoneFee.ToString("0.00");
        ValueTotal = data.TotalFee.ToString("0.00");
    }

    private static string FormatFinishedEnd(WorkInfoDto work)
    {
        // When the formatted end is blank, the dash keeps the field from showing an empty string.
        var named = CultureDateTime.FormatUnixOrText(work.EndDate, work.EndDateName);
        if (!string.IsNullOrWhiteSpace(named))
            return named;
        return "—";
    }

    private void ClearValues()
    {
        // Resets all ten values to dashes, so a failed reload leaves no figures from an earlier
        // shift on screen.
        ValueUser = ValueStart = ValueEnd = ValueOut = ValueAb = ValueArrears = "—";
        ValueIn = ValueEpay = ValueTotal = ValueCash = "—";
    }

    [RelayCommand]
    private async Task PrintAsync()
    {
        if (_work == null)
        {
            StatusText = _loc["WorkInfo.NoPrintData"];
            return;
        }

        // The printer is checked before the confirmation prompt, so the user is not asked to
        // confirm when there is no default printer.
        var printer = WorkInfoPrinter.DefaultPrinterName;
        if (string.IsNullOrWhiteSpace(printer))
        {
            StatusText = _loc["WorkInfo.NoPrinter"];
            return;
        }

        if (ConfirmPrintAsync != null)
        {
            var confirmed = await ConfirmPrintAsync(
                _loc["WorkInfo.Print"],
                _loc.Format("WorkInfo.PrintConfirm", printer)).ConfigureAwait(true);
            if (!confirmed)
                return;
        }

        try
        {
            // The rows are built from the displayed label and value properties, so the printout
            // matches the screen text, dashes included.
            var rows = new List<(string Label, string Value)>
            {
                (LabelUser, ValueUser),
                (LabelStart, ValueStart),
                (LabelEnd, ValueEnd),
                (LabelIn, ValueIn),
                (LabelOut, ValueOut),
                (LabelAb, ValueAb),
                (LabelArrears, ValueArrears)
            };
            if (ShowIncome)
            {
                rows.Add((LabelCash, ValueCash));
                rows.Add((LabelEpay, ValueEpay));
                rows.Add((LabelTotal, ValueTotal));
            }

            WorkInfoPrinter.Print(_work, WindowTitle, rows);
            StatusText = _loc.Format("WorkInfo.PrintSent", printer);
        }
        catch (Exception ex)
        {
            // Any exception from printing is caught, and its message, or a localized fallback,
            // goes into the status text.
            StatusText = string.IsNullOrWhiteSpace(ex.Message) ? _loc["WorkInfo.PrintFailed"] : ex.Message;
        }
    }

    [RelayCommand]
    private async Task WorkOffAsync()
    {
        // `IsBusy` stays true for the whole call; the finally resets it even when `WorkOffAsync`
        // throws, and that exception still propagates.
        IsBusy = true;
        try
        {
            var result = await _api.WorkOffAsync().ConfigureAwait(true);
            // The server message is shown whether or not the work-off succeeded.
            StatusText = result.Message;
            if (result.Status)
            {
                WorkedOff = true;
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);
}
