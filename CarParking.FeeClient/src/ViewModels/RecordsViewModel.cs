/*
 * Backs the vehicle records window. Each query sends the chosen record kind, the trimmed search
 * text and a date range to the fee API, and loads pages of 50 rows into an observable list. Before
 * a row is shown it is stamped with the current kind's label, blank times and amounts get the
 * localized dash, and amounts are formatted as money. The kind and date-range flags are recomputed
 * whenever their source properties change, so toggle buttons stay in sync however the values were
 * set. Closing and opening details are raised as events for the view to handle.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

public partial class RecordsViewModel : ViewModelBase
{
    /// <summary>
    /// Both the first query and each further page request this many rows.
    /// </summary>
    private const int PageSize = 50;
    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;
    /// <summary>
    /// Total matching records reported by the last successful response, compared against Rows.Count
    /// to decide whether more pages exist.
    /// </summary>
    private int _totalCount;
    private string _queryKind = "in";
    private string _querySearch = "";
    private DateTime? _queryStart;
    private DateTime? _queryEnd;
    /// <summary>
    /// Set when a query is asked for while another request runs; it starts once that one ends.
    /// </summary>
    private bool _queryAgain;

    /// <summary>
    /// Starts on the 'in' kind over the last seven days and runs no query. Setting StartDate first
    /// fires NotifyRangeFlags while EndDate is still null, which leaves every range flag false. The
    /// explicit calls at the end recompute the flags from the final values.
    /// </summary>
    public RecordsViewModel(IFeeApiClient api, ILocalizationService loc)
    {
        _api = api;
        _loc = loc;
        var today = DateTime.Today;
        StartDate = today.AddDays(-7);
        EndDate = today;
        RefreshLabels();
        NotifyKindFlags();
        NotifyRangeFlags();
    }

    /// <summary>
    /// Raised by the Close command.
    /// </summary>
    public event EventHandler? CloseRequested;
    /// <summary>
    /// Raised with the chosen row once OpenDetail has checked that it has a positive Id.
    /// </summary>
    public event EventHandler<RecordRowDto>? DetailRequested;

    /// <summary>
    /// Rows are only added while a query is extended page by page, and they are cleared only when a
    /// new first-page response arrives.
    /// </summary>
    public ObservableCollection<RecordRowDto> Rows { get; } = new();

    /// <summary>
    /// The string properties from here down to ColDetail hold localized texts, and only
    /// RefreshLabels fills them.
    /// </summary>
    [ObservableProperty]
    private string _windowTitle = "";
    [ObservableProperty]
    private string _filterSectionTitle = "";
    [ObservableProperty]
    private string _resultSectionTitle = "";
    [ObservableProperty]
    private string _inButtonText = "";
    [ObservableProperty]
    private string _outButtonText = "";
    [ObservableProperty]
    private string _arrearButtonText = "";
    [ObservableProperty]
    private string _abButtonText = "";
    [ObservableProperty]
    private string _searchWatermark = "";
    [ObservableProperty]
    private string _queryButtonText = "";
    [ObservableProperty]
    private string _closeButtonText = "";
    [ObservableProperty]
    private string _resetButtonText = "";
    [ObservableProperty]
    private string _loadMoreButtonText = "";
    [ObservableProperty]
    private string _detailButtonText = "";
    [ObservableProperty]
    private string _emptyText = "";
    [ObservableProperty]
    private string _loadingText = "";
    [ObservableProperty]
    private string _dashText = "";
    [ObservableProperty]
    private string _startTimeLabel = "";
    [ObservableProperty]
    private string _endTimeLabel = "";
    [ObservableProperty]
    private string _todayButtonText = "";
    [ObservableProperty]
    private string _last7ButtonText = "";
    [ObservableProperty]
    private string _last30ButtonText = "";
    [ObservableProperty]
    private string _colPlate = "";
    [ObservableProperty]
    private string _colCarType = "";
    [ObservableProperty]
    private string _colInTime = "";
    [ObservableProperty]
    private string _colOutTime = "";
    [ObservableProperty]
    private string _colAmount = "";
    [ObservableProperty]
    private string _colStatus = "";
    [ObservableProperty]
    private string _colRemark = "";
    [ObservableProperty]
    private string _colDetail = "";

    /// <summary>
    /// Trimmed before it is sent, so surrounding spaces never reach the API.
    /// </summary>
    [ObservableProperty]
    private string _search = "";
    /// <summary>
    /// One of "in", "out", "arrear" or "ab". Changing it updates the IsKind flags through
    /// OnKindChanged.
    /// </summary>
    [ObservableProperty]
    private string _kind = "in";
    [ObservableProperty]
    private string _statusText = "";
    [ObservableProperty]
    private bool _isBusy;
    [ObservableProperty]
    private bool _isLoadingMore;
    [ObservableProperty]
    private bool _canLoadMore;
    [ObservableProperty]
    private bool _hasRows;
    [ObservableProperty]
    private bool _showEmpty;
    [ObservableProperty]
    private bool _queryFailed;

    /// <summary>
    /// Exactly one of these is true for the four known kinds, so the view can highlight the active
    /// kind button.
    /// </summary>
    [ObservableProperty]
    private bool _isKindIn;
    [ObservableProperty]
    private bool _isKindOut;
    [ObservableProperty]
    private bool _isKindArrear;
    [ObservableProperty]
    private bool _isKindAb;
    [ObservableProperty]
    private bool _isRangeToday;
    [ObservableProperty]
    private bool _isRange7;
    [ObservableProperty]
    private bool _isRange30;

    /// <summary>
    /// Fallback for OpenDetail when the command has no row parameter.
    /// </summary>
    [ObservableProperty]
    private RecordRowDto? _selectedRow;
    [ObservableProperty]
    private DateTime? _startDate;
    [ObservableProperty]
    private DateTime? _endDate;

    private void RefreshLabels()
    {
        WindowTitle = _loc["Records.Title"];
        FilterSectionTitle = _loc["Common.SectionFilter"];
        ResultSectionTitle = _loc["Common.SectionResult"];
        InButtonText = _loc["Records.In"];
        OutButtonText = _loc["Records.Out"];
        ArrearButtonText = _loc["Records.Arrear"];
        AbButtonText = _loc["Records.Ab"];
        SearchWatermark = _loc["Records.SearchWatermark"];
        QueryButtonText = _loc["Common.Query"];
        CloseButtonText = _loc["Common.Close"];
        ResetButtonText = _loc["Common.Reset"];
        LoadMoreButtonText = _loc["Common.LoadMore"];
        DetailButtonText = _loc["Common.Detail"];
        EmptyText = _loc["Common.EmptyResult"];
        LoadingText = _loc["Common.Loading"];
        DashText = _loc["Common.Dash"];
        StartTimeLabel = _loc["Records.StartTime"];
        EndTimeLabel = _loc["Records.EndTime"];
        TodayButtonText = _loc["Records.Today"];
        Last7ButtonText = _loc["Records.Last7"];
        Last30ButtonText = _loc["Records.Last30"];
        ColPlate = _loc["Records.ColPlate"];
        ColCarType = _loc["Records.ColCarType"];
        ColInTime = _loc["Records.ColInTime"];
        ColOutTime = _loc["Records.ColOutTime"];
        ColAmount = _loc["Records.ColAmount"];
        ColStatus = _loc["Records.ColStatus"];
        ColRemark = _loc["Records.ColRemark"];
        ColDetail = _loc["Records.ColDetail"];
    }

    private void NotifyKindFlags()
    {
        IsKindIn = Kind == "in";
        IsKindOut = Kind == "out";
        IsKindArrear = Kind == "arrear";
        IsKindAb = Kind == "ab";
    }

    /// <summary>
    /// Compares dates with their time parts removed. Start = today−7 with end = today sets IsRange7
    /// only. A picked range such as today−5 to today sets no flag.
    /// </summary>
    private void NotifyRangeFlags()
    {
        var today = DateTime.Today;
        var start = StartDate?.Date;
        var end = EndDate?.Date;
        IsRangeToday = start == today && end == today;
        IsRange7 = start == today.AddDays(-7) && end == today;
        IsRange30 = start == today.AddDays(-30) && end == today;
    }

    /// <summary>
    /// Any kind other than the three listed falls back to the 'in' label.
    /// </summary>
    private string StatusLabelForKind(string kind)
    {
        return kind switch
        {
            "out" => OutButtonText,
            "arrear" => ArrearButtonText,
            "ab" => AbButtonText,
            _ => InButtonText,
        };
    }

    /// <summary>
    /// Widens the end date to the last second of its day, so a record at 23:59:59 on the end day is
    /// included. A null end stays null.
    /// </summary>
    private static DateTime? ToRangeEnd(DateTime? endDate)
    {
        if (endDate == null)
            return null;
        return endDate.Value.Date.AddDays(1).AddSeconds(-1);
    }

    /// <summary>
    /// Runs once per row before it enters Rows. The status comes from the filter kind, not from any
    /// field of the record. Amount and AmountInfo always end up equal, either both the dash or both
    /// the formatted amount.
    /// </summary>
    private void ApplyRowDefaults(RecordRowDto r)
    {
        r.StatusKind = _queryKind;
        r.StatusText = StatusLabelForKind(_queryKind);
        if (string.IsNullOrWhiteSpace(r.OutTime))
            r.OutTime = DashText;
        if (string.IsNullOrWhiteSpace(r.InTime))
            r.InTime = DashText;
        if (string.IsNullOrWhiteSpace(r.Amount))
        {
            r.Amount = DashText;
            r.AmountInfo = DashText;
        }
        else
        {
            r.Amount = MoneyFormat.Format(r.Amount);
            r.AmountInfo = r.Amount;
        }
    }

    /// <summary>
    /// With 120 records in total, CanLoadMore is true after the first page (50 rows) and after the
    /// second (100 rows), and false at 120. ShowEmpty is suppressed after a failed query, so the
    /// error message is not covered by the empty-result text.
    /// </summary>
    private void UpdateListState()
    {
        HasRows = Rows.Count > 0;
        ShowEmpty = !QueryFailed && Rows.Count == 0;
        CanLoadMore = Rows.Count > 0 && Rows.Count < _totalCount;
        StatusText = _loc.Format("Common.Showing", _totalCount, Rows.Count);
    }

    [RelayCommand]
    private async Task QueryAsync()
    {
        // A request while another one is still running is queued, so a kind or range picked
        // meanwhile is still queried.
        if (IsBusy || IsLoadingMore)
        {
            _queryAgain = true;
            return;
        }
        IsBusy = true;
        QueryFailed = false;
        ShowEmpty = false;
        CanLoadMore = false;
        _queryKind = Kind;
        _querySearch = Search.Trim();
        _queryStart = StartDate?.Date;
        _queryEnd = ToRangeEnd(EndDate);
        try
        {
            var (ok, msg, rows, total) = await _api
                .GetRecordsAsync(_queryKind, _querySearch, 0, PageSize, _queryStart, _queryEnd)
                .ConfigureAwait(true);
            // Clearing happens after the await, so the old rows stay visible until the new
            // response arrives.
            Rows.Clear();
            if (!ok)
            {
                // On failure the status line shows the API message. ShowEmpty stays false and
                // UpdateListState is skipped, so the error text is not replaced by the usual
                // count.
                QueryFailed = true;
                HasRows = false;
                _totalCount = 0;
                StatusText = msg;
                return;
            }

            // The total is taken from each response because records can change between queries.
            _totalCount = total;
            foreach (var r in rows)
            {
                ApplyRowDefaults(r);
                Rows.Add(r);
            }

            UpdateListState();
        }
        finally
        {
            IsBusy = false;
            if (_queryAgain)
            {
                _queryAgain = false;
                _ = QueryAsync();
            }
        }
    }

    [RelayCommand]
    private async Task LoadMoreAsync()
    {
        // Runs only after a successful first page that reported more records than are loaded.
        if (IsBusy || IsLoadingMore || !CanLoadMore)
            return;
        IsLoadingMore = true;
        try
        {
            // The offset is the number of rows already loaded. A later page request uses the
            // filters of the last first-page query, not any edited since.
            var (ok, msg, rows, total) = await _api
                .GetRecordsAsync(_queryKind, _querySearch, Rows.Count, PageSize, _queryStart, _queryEnd)
                .ConfigureAwait(true);
            // On failure the loaded rows and the count are kept, and only the status line shows
            // the message.
            if (!ok)
            {
                StatusText = msg;
                return;
            }

            _totalCount = total;
            foreach (var r in rows)
            {
                ApplyRowDefaults(r);
                Rows.Add(r);
            }

            UpdateListState();
        }
        finally
        {
            IsLoadingMore = false;
            if (_queryAgain)
            {
                _queryAgain = false;
                _ = QueryAsync();
            }
        }
    }

    /// <summary>
    /// Returns to the constructor's default seven-day range and clears the search. The kind is
    /// kept.
    /// </summary>
    [RelayCommand]
    private void ResetFilters()
    {
        Search = "";
        var today = DateTime.Today;
        StartDate = today.AddDays(-7);
        EndDate = today;
        QueryAsync();
    }

    [RelayCommand]
    private void SetRangeToday()
    {
        var today = DateTime.Today;
        StartDate = today;
        EndDate = today;
        QueryAsync();
    }

    [RelayCommand]
    private void SetRange7()
    {
        var today = DateTime.Today;
        StartDate = today.AddDays(-7);
        EndDate = today;
        QueryAsync();
    }

    [RelayCommand]
    private void SetRange30()
    {
        var today = DateTime.Today;
        StartDate = today.AddDays(-30);
        EndDate = today;
        QueryAsync();
    }

    /// <summary>
    /// The four kind commands set Kind, which recomputes the flags, and then start a new first-page
    /// query.
    /// </summary>
    [RelayCommand]
    private void SetIn()
    {
        Kind = "in";
        QueryAsync();
    }

    [RelayCommand]
    private void SetOut()
    {
        Kind = "out";
        QueryAsync();
    }

    [RelayCommand]
    private void SetArrear()
    {
        Kind = "arrear";
        QueryAsync();
    }

    [RelayCommand]
    private void SetAb()
    {
        Kind = "ab";
        QueryAsync();
    }

    [RelayCommand]
    private void Close()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void OpenDetail(RecordRowDto? row)
    {
        if (row == null)
            row = SelectedRow;
        if (row == null || row.Id <= 0)
        {
            StatusText = _loc["Records.DetailNeedSelect"];
            return;
        }

        DetailRequested?.Invoke(this, row);
    }

    /// <summary>
    /// These generated change hooks keep the kind and range flags consistent with edits made in the
    /// view, such as picking a date directly.
    /// </summary>
    partial void OnKindChanged(string value) => NotifyKindFlags();
    partial void OnStartDateChanged(DateTime? value) => NotifyRangeFlags();
    partial void OnEndDateChanged(DateTime? value) => NotifyRangeFlags();
}
