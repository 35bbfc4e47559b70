/*
 * Backs a vehicle-and-card lookup window. It loads the card-type filter list, queries the fee API
 * one page at a time, and tags each returned row with a validity status before adding it to the
 * bound Rows collection. LoadAsync must run first so that the card-type list and its "all" entry
 * exist. QueryAsync then replaces Rows with the first page, and LoadMoreAsync appends later pages,
 * using Rows.Count as the offset. Shared IsBusy and IsLoadingMore guards allow only one request at
 * a time, and opening a card or closing the window is handed to the view through events.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

/// <summary>
/// 车卡管理：车辆数据分页展示，可选卡类型、姓名、电话过滤。
/// </summary>
public partial class CarsViewModel : ViewModelBase
{
    /// <summary>
    /// Rows requested per call; with 50, the second page is requested at offset 50.
    /// </summary>
    private const int PageSize = 50;
    /// <summary>
    /// Cards whose end date falls between today and today plus this many days, inclusive, are
    /// marked as expiring.
    /// </summary>
    private const int ExpiringSoonDays = 7;

    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;
    /// <summary>
    /// Total reported by the server for the current filter; it is compared with Rows.Count to
    /// decide CanLoadMore and reset to 0 when a query fails.
    /// </summary>
    private int _totalCount;
    /// <summary>
    /// Kept so that a reset can reselect it; it stays null until LoadAsync runs, so ResetFilters
    /// then falls back to the first CardTypes entry.
    /// </summary>
    private IdNameDto? _allCardType;
    /// <summary>
    /// Filters sent by the last QueryAsync; LoadMoreAsync reuses them so later pages match the
    /// rows already loaded.
    /// </summary>
    private string _querySearch = "";
    private int _queryCardTypeId = -1;
    private string? _queryTrueName;
    private string? _queryPhone;

    public ObservableCollection<CarRowDto> Rows { get; } = new();
    public ObservableCollection<IdNameDto> CardTypes { get; } = new();

    [ObservableProperty] private IdNameDto? _selectedCardType;
    [ObservableProperty] private CarRowDto? _selectedRow;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isLoadingMore;
    [ObservableProperty] private bool _canLoadMore;
    [ObservableProperty] private bool _hasRows;
    [ObservableProperty] private bool _showEmpty;
    [ObservableProperty] private bool _queryFailed;

    [ObservableProperty] private string _windowTitle = "";
    [ObservableProperty] private string _filterSectionTitle = "";
    [ObservableProperty] private string _resultSectionTitle = "";
    [ObservableProperty] private string _searchWatermark = "";
    [ObservableProperty] private string _cardTypeLabel = "";
    [ObservableProperty] private string _trueNameWatermark = "";
    [ObservableProperty] private string _phoneWatermark = "";
    [ObservableProperty] private string _queryButtonText = "";
    [ObservableProperty] private string _closeButtonText = "";
    [ObservableProperty] private string _resetButtonText = "";
    [ObservableProperty] private string _loadMoreButtonText = "";
    [ObservableProperty] private string _viewCardButtonText = "";
    [ObservableProperty] private string _emptyText = "";
    [ObservableProperty] private string _loadingText = "";
    [ObservableProperty] private string _colPlate = "";
    [ObservableProperty] private string _colType = "";
    [ObservableProperty] private string _colName = "";
    [ObservableProperty] private string _colPhone = "";
    [ObservableProperty] private string _colStart = "";
    [ObservableProperty] private string _colEnd = "";
    [ObservableProperty] private string _colBalance = "";
    [ObservableProperty] private string _colRemark = "";
    [ObservableProperty] private string _colStatus = "";
    [ObservableProperty] private string _colCard = "";
    [ObservableProperty] private string _search = "";
    [ObservableProperty] private string _trueName = "";
    [ObservableProperty] private string _phone = "";
    [ObservableProperty] private string _statusText = "";

    public CarsViewModel(IFeeApiClient api, ILocalizationService loc)
    {
        _api = api;
        _loc = loc;
        // Labels are read once, at construction; nothing here reads them again later.
        RefreshLabels();
    }

    public event EventHandler? CloseRequested;
    /// <summary>点击「查看车卡」时触发，参数为当前行。</summary>
    public event EventHandler<CarRowDto>? CardRequested;

    private void RefreshLabels()
    {
        WindowTitle = _loc["Cars.Title"];
        FilterSectionTitle = _loc["Common.SectionFilter"];
        ResultSectionTitle = _loc["Common.SectionResult"];
        SearchWatermark = _loc["Cars.SearchWatermark"];
        CardTypeLabel = _loc["Cars.CardType"];
        TrueNameWatermark = _loc["Cars.TrueNameWatermark"];
        PhoneWatermark = _loc["Cars.PhoneWatermark"];
        QueryButtonText = _loc["Common.Query"];
        CloseButtonText = _loc["Common.Close"];
        ResetButtonText = _loc["Common.Reset"];
        LoadMoreButtonText = _loc["Common.LoadMore"];
        ViewCardButtonText = _loc["Cars.ViewCard"];
        EmptyText = _loc["Cars.Empty"];
        LoadingText = _loc["Common.Loading"];
        ColPlate = _loc["Cars.ColPlate"];
        ColType = _loc["Cars.ColType"];
        ColName = _loc["Cars.ColName"];
        ColPhone = _loc["Cars.ColPhone"];
        ColStart = _loc["Cars.ColStart"];
        ColEnd = _loc["Cars.ColEnd"];
        ColBalance = _loc["Cars.ColBalance"];
        ColRemark = _loc["Cars.ColRemark"];
        ColStatus = _loc["Cars.ColStatus"];
        ColCard = _loc["Cars.ColCard"];
    }

    public async Task LoadAsync()
    {
        CardTypes.Clear();
        // Id -1 is the local "all" entry; its Id is passed to the query unchanged, the same value
        // used when nothing is selected.
        _allCardType = new IdNameDto { Id = -1, Name = _loc["Cars.CardTypeAll"] };
        CardTypes.Add(_allCardType);

        // ConfigureAwait(true) resumes on the captured context, because the bound CardTypes
        // collection is modified after the await.
        var (ok, err, types) = await _api.GetCardTypesAsync().ConfigureAwait(true);
        if (ok)
        {
            foreach (var t in types)
            {
                if (t is null) continue;

                // Falls back to CardName when Name is blank, so each option has display text.
                if (string.IsNullOrWhiteSpace(t.Name) && !string.IsNullOrWhiteSpace(t.CardName))
                {
                    t.Name = t.CardName;
                }


                CardTypes.Add(t);
            }   
        }
        else if (!string.IsNullOrWhiteSpace(err))
        {
            // On failure the error replaces the empty-list text, and the list still offers only
            // the "all" and blacklist entries.
            EmptyText = err;
        }

        // 始终追加固定的"黑名单"选项（不依赖服务端返回）
        CardTypes.Add(new IdNameDto { Id = -2, Name = _loc["Cars.CardTypeBlack"] });

        // Selection is set last, after every option is already in the collection.
        SelectedCardType = _allCardType;
    }

    /// <summary>
    /// 根据「是否储值卡 / 余额是否大于 0 / 有效期」判定状态。
    /// 优先级：黑名单 > 储值卡（余额决定）> 包月卡（有效期）。
    /// </summary>
    private void ApplyValidity(CarRowDto r)
    {
        // 先做余额格式化（"125.5" -> "125.50"）
        if (!string.IsNullOrWhiteSpace(r.Balance))
        {
            // Formatting runs first, so the fallback below parses the formatted string, which is
            // why it strips currency symbols and commas.
            r.Balance = MoneyFormat.Format(r.Balance);
        }

        // 兜底：若 HasBalance 尚未被设置，按原始余额值判断
        if (!r.HasBalance && !string.IsNullOrWhiteSpace(r.Balance))
        {
            // Example: "¥1,250.00" becomes "1250.00", which parses as 1250 > 0, so HasBalance
            // becomes true. The invariant culture is tried first, then the current culture. Zero,
            // negative or unparseable values leave HasBalance false.
            var raw = r.Balance!.Trim().Replace("￥", "").Replace("¥", "").Replace(",", "");
            if ((decimal.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out var val) ||
                 decimal.TryParse(raw, NumberStyles.Any, CultureInfo.CurrentCulture, out val)) && val > 0)
            {
                r.HasBalance = true;
            }
        }

        // A card name equal to the localized blacklist label also matches, so the check works in
        // any UI language.
        var blackLabel = _loc["Cars.CardTypeBlack"];

        // 1) 黑名单：卡类型 ID = -2、CardKind = 5、或卡类型名包含"黑名单"
        if (r.CardTypeId == -2
            || r.CardKind == 5
            || (!string.IsNullOrWhiteSpace(r.CardName) &&
                (r.CardName.Contains("黑名单", StringComparison.OrdinalIgnoreCase) ||
                 r.CardName.Contains("Black", StringComparison.OrdinalIgnoreCase) ||
                 r.CardName.Equals(blackLabel, StringComparison.OrdinalIgnoreCase))))
        {
            r.ValidityKind = "blacklist";
            r.ValidityText = _loc["Cars.StatusBlacklist"];
            return;
        }

        // 2) 储值卡
        if (r.IsStoredValue)
        {
            if (r.HasBalance)
            {
                r.ValidityKind = "valid";
                r.ValidityText = _loc["Cars.StatusValid"];
            }
            else
            {
                r.ValidityKind = "expired";
                r.ValidityText = _loc["Cars.StatusExpired"];
            }
            return;
        }

        // 3) 非储值卡（包月）：按有效期判断
        if (!TryParseDate(r.EndDate, out var end))
        {
            // A missing or unparseable end date counts as valid, not expired.
            r.ValidityKind = "valid";
            r.ValidityText = _loc["Cars.StatusValid"];
            return;
        }

        // Only dates are compared. If today is the 10th, an end on the 9th is expired, the 10th to
        // the 17th is expiring, and the 18th is valid.
        var today = DateTime.Today;
        if (end.Date < today)
        {
            r.ValidityKind = "expired";
            r.ValidityText = _loc["Cars.StatusExpired"];
            return;
        }
        if (end.Date <= today.AddDays(ExpiringSoonDays))
        {
            r.ValidityKind = "expiring";
            r.ValidityText = _loc["Cars.StatusExpiring"];
            return;
        }
        r.ValidityKind = "valid";
        r.ValidityText = _loc["Cars.StatusValid"];
    }

    private static bool TryParseDate(string? text, out DateTime date)
    {
        date = default;
        // Dash placeholders count as no date; other text is parsed with the current culture.
        if (string.IsNullOrWhiteSpace(text) || text == "—" || text == "-") return false;
        return DateTime.TryParse(text, out date);
    }

    private void UpdateListState()
    {
        HasRows = Rows.Count > 0;
        // The empty message stays hidden after a failure, so it doesn't compete with the error
        // shown in StatusText.
        ShowEmpty = !QueryFailed && Rows.Count == 0;
        // Requires at least one row, so an empty first page never offers "load more".
        CanLoadMore = Rows.Count > 0 && Rows.Count < _totalCount;
        StatusText = _loc.Format("Common.Showing", _totalCount, Rows.Count);
    }

    [RelayCommand]
    private async Task QueryAsync()
    {
        // Blocks overlapping requests, such as a double click or a query while another page is
        // loading.
        if (IsBusy || IsLoadingMore) return;
        IsBusy = true;
        QueryFailed = false;
        ShowEmpty = false;
        CanLoadMore = false;
        try
        {
            var cardTypeId = SelectedCardType?.Id ?? -1;
            _querySearch = Search.Trim();
            _queryCardTypeId = cardTypeId;
            _queryTrueName = string.IsNullOrWhiteSpace(TrueName) ? null : TrueName.Trim();
            _queryPhone = string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim();
            var (ok, err, data, total) = await _api
                .GetCarsAsync(_querySearch, 0, PageSize, cardTypeId,
                              _queryTrueName,
                              _queryPhone)
                .ConfigureAwait(true);
            // Rows are cleared only after the await, so old results stay visible while the request
            // is pending; they are cleared even when it fails.
            Rows.Clear();
            if (!ok)
            {
                // Flags are set here instead of calling UpdateListState, so StatusText keeps the
                // error, and CanLoadMore stays false from the start of the method.
                QueryFailed = true;
                HasRows = false;
                _totalCount = 0;
                StatusText = err;
                return;
            }
            _totalCount = total;
            foreach (var r in data)
            {
                ApplyValidity(r);
                Rows.Add(r);
            }
            UpdateListState();
        }
        finally
        {
            // Clears the busy flag even if the API call throws; the exception still reaches the
            // caller.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task LoadMoreAsync()
    {
        // Runs only after a successful query that left rows to fetch, so the Rows.Count offset
        // matches rows already loaded.
        if (IsBusy || IsLoadingMore || !CanLoadMore) return;
        IsLoadingMore = true;
        try
        {
            var (ok, err, data, total) = await _api
                .GetCarsAsync(_querySearch, Rows.Count, PageSize, _queryCardTypeId,
                              _queryTrueName,
                              _queryPhone)
                .ConfigureAwait(true);
            if (!ok)
            {
                // Existing rows and CanLoadMore are left as they are, so the user can try again.
                StatusText = err;
                return;
            }
            // The total is refreshed on every page; if it is now no larger than Rows.Count,
            // CanLoadMore turns false.
            _totalCount = total;
            foreach (var r in data)
            {
                ApplyValidity(r);
                Rows.Add(r);
            }
            UpdateListState();
        }
        finally
        {
            IsLoadingMore = false;
        }
    }

    [RelayCommand]
    private void ResetFilters()
    {
        Search = "";
        TrueName = "";
        Phone = "";
        SelectedCardType = _allCardType ?? CardTypes.FirstOrDefault();
        // Not awaited. If a request is already running, the guard in QueryAsync returns at once,
        // and the cleared filters are not queried.
        _ = QueryAsync();
    }

    [RelayCommand]
    private void OpenCard(CarRowDto? row)
    {
        // A command parameter wins; without one, the selected row is used, and nothing happens if
        // neither is set.
        row ??= SelectedRow;
        if (row == null) return;
        CardRequested?.Invoke(this, row);
    }

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);
}
