/*
 * Drives a device search dialog over the SearchService singleton. StartSearch begins discovery, an
 * 800 ms DispatcherTimer rebuilds the grid through RefreshResults, and a 12-second background
 * delay calls StopSearch on the UI thread unless it is cancelled first. Each rebuild filters the
 * service's found devices by the selected kind and marks any device already bound to another lane.
 * The status line joins a count with localized skip and error notes. Fill and BindSave record the
 * chosen item and a save flag, stop the search and raise CloseRequested, so the owner can then
 * read AppliedItem and SaveAfterApply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CarParking.FeeClient.Localization;
using CarParking.Service.Device.SDK;
using CarParking.Service.Service.Search;
using CarParking.Service.Service.Search.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels
{
    /// <summary>
    /// 设备搜索：设备类别筛选（全部/摄像头/卡机）、开始/停止搜索、搜索结果网格，
    /// 「填充」或「绑定并保存」带回当前选中项去填充 IP / 端口 / 设备序列号。
    /// </summary>
    public partial class DeviceSearchViewModel : ViewModelBase
    {
        /// <summary>
        /// Time in milliseconds after which a started search stops itself; a background task waits
        /// this long before calling StopSearch.
        /// </summary>
        private const int AutoStopMs = 12000;

        private readonly ILocalizationService _loc;
        /// <summary>
        /// Used only to detect devices bound elsewhere: the lane whose WayId equals _currentWayId
        /// is skipped, so a device held by the current lane shows as free.
        /// </summary>
        private readonly IReadOnlyList<LaneConfigItem> _lanes;
        /// <summary>
        /// A value of zero or less makes Apply refuse with the NeedLane message.
        /// </summary>
        private readonly int _currentWayId;
        /// <summary>
        /// Ticks on the UI thread while a search runs, so each tick can rebuild Items directly.
        /// </summary>
        private readonly DispatcherTimer _pollTimer;
        /// <summary>
        /// Cancels the pending auto-stop delay; it is replaced on each StartSearch, so only the
        /// latest search can end itself.
        /// </summary>
        private CancellationTokenSource? _autoStop;

        public ObservableCollection<DeviceSearchFilterOption> Filters { get; } = new();
        public ObservableCollection<DeviceSearchItem> Items { get; } = new();

        [ObservableProperty] private bool _isSearching;
        [ObservableProperty] private DeviceSearchFilterOption? _selectedFilter;
        [ObservableProperty] private DeviceSearchItem? _selectedItem;

        [ObservableProperty] private string _windowTitle = "";
        [ObservableProperty] private string _filterLabel = "";
        [ObservableProperty] private string _startButtonText = "";
        [ObservableProperty] private string _stopButtonText = "";
        [ObservableProperty] private string _fillButtonText = "";
        [ObservableProperty] private string _bindSaveButtonText = "";
        [ObservableProperty] private string _closeButtonText = "";
        [ObservableProperty] private string _colType = "";
        [ObservableProperty] private string _colKind = "";
        [ObservableProperty] private string _colIp = "";
        [ObservableProperty] private string _colPort = "";
        [ObservableProperty] private string _colSn = "";
        [ObservableProperty] private string _colBound = "";
        [ObservableProperty] private string _statusText = "";

        public DeviceSearchViewModel(
            ILocalizationService loc,
            IReadOnlyList<LaneConfigItem> lanes,
            int currentWayId)
        {
            _loc = loc;
            _lanes = lanes;
            _currentWayId = currentWayId;

            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
            _pollTimer.Tick += (_, _) => RefreshResults();

            RefreshLabels();
            SelectedFilter = Filters.FirstOrDefault();
        }

        /// <summary>
        /// Set only by Apply after all its checks pass; it stays null when the dialog closes
        /// through Close.
        /// </summary>
        public DeviceSearchItem? AppliedItem { get; private set; }
        public bool SaveAfterApply { get; private set; }
        public event EventHandler? CloseRequested;

        /// <summary>
        /// Changing the kind filter rebuilds the grid at once, even when no search is running.
        /// </summary>
        partial void OnSelectedFilterChanged(DeviceSearchFilterOption? value) => RefreshResults();

        private void RefreshLabels()
        {
            WindowTitle = _loc["DeviceSearch.Title"];
            FilterLabel = _loc["DeviceSearch.Filter"];
            StartButtonText = _loc["DeviceSearch.Start"];
            StopButtonText = _loc["DeviceSearch.Stop"];
            FillButtonText = _loc["DeviceSearch.Fill"];
            BindSaveButtonText = _loc["DeviceSearch.BindSave"];
            CloseButtonText = _loc["Common.Close"];
            ColType = _loc["DeviceSearch.ColType"];
            ColKind = _loc["DeviceSearch.ColKind"];
            ColIp = _loc["DeviceSearch.ColIp"];
            ColPort = _loc["DeviceSearch.ColPort"];
            ColSn = _loc["DeviceSearch.ColSn"];
            ColBound = _loc["DeviceSearch.ColBound"];

            // The filter options are recreated as new objects, so the previous choice is restored
            // by Id rather than by reference; with no earlier choice it falls back to the first
            // option, "all".
            var prev = SelectedFilter?.Id;
            Filters.Clear();
            Filters.Add(new DeviceSearchFilterOption { Id = "all", Name = _loc["DeviceSearch.FilterAll"] });
            Filters.Add(new DeviceSearchFilterOption { Id = "camera", Name = _loc["DeviceSearch.FilterCamera"] });
            Filters.Add(new DeviceSearchFilterOption { Id = "card", Name = _loc["DeviceSearch.FilterCard"] });
            SelectedFilter = Filters.FirstOrDefault(f => f.Id == prev) ?? Filters[0];
        }

        [RelayCommand]
        private void StartSearch()
        {
            try
            {
                // If StartFind throws, only the localized message is shown; the searching flag,
                // the timer and the auto-stop task stay as they were.
                SearchService.GetInstance().StartFind();
            }
            catch (Exception ex)
            {
                StatusText = LocalizeSearchNote(ex.Message);
                return;
            }
            IsSearching = true;
            StatusText = _loc["DeviceSearch.Searching"];
            _pollTimer.Start();
            // Cancelling the older token ends any earlier auto-stop task, so pressing Start twice
            // never stops the new search when the first one's 12 seconds run out.
            _autoStop?.Cancel();
            _autoStop = new CancellationTokenSource();
            var token = _autoStop.Token;
            _ = Task.Run(async () =>
            {
                // Cancellation from StopSearch or Cleanup ends the task quietly. Only a full 12000
                // ms wait reaches StopSearch, which is sent to the UI thread because it touches
                // bound collections and the timer.
                try { await Task.Delay(AutoStopMs, token).ConfigureAwait(false); }
                catch (OperationCanceledException) { return; }
                await Dispatcher.UIThread.InvokeAsync(StopSearch);
            }, token);
            // Refreshes at once so devices the service already holds appear before the first 800
            // ms tick.
            RefreshResults();
        }

        [RelayCommand]
        private void StopSearch()
        {
            _autoStop?.Cancel();
            _pollTimer.Stop();
            // StopFind failures are swallowed so the UI state below is always reset.
            try { SearchService.GetInstance().StopFind(); } catch { }
            IsSearching = false;
            // This final refresh picks up devices found since the last tick; it leaves the status
            // alone because IsSearching is already false.
            RefreshResults();
            List<string> skips = new List<string>();
            List<string> errors = new List<string>();
            try
            {
                var search = SearchService.GetInstance();
                skips = search.GetSearchSkips();
                errors = search.GetSearchErrors();
            }
            catch { }
            // An empty grid shows the empty message plus notes; otherwise the stopped text, the
            // count and the notes are joined with " · ".
            if (Items.Count == 0)
                StatusText = AppendNotes(_loc["DeviceSearch.Empty"], skips, errors);
            else
                StatusText = BuildStatus(_loc["DeviceSearch.Stopped"], Items.Count, skips, errors);
        }

        private void RefreshResults()
        {
            List<CameraModel> found;
            List<string> errors, skips;
            try
            {
                var search = SearchService.GetInstance();
                // Copies the service's list so the loop works on a fixed snapshot; a null list
                // counts as empty.
                found = search.camearaArray?.ToList() ?? new List<CameraModel>();
                errors = search.GetSearchErrors();
                skips = search.GetSearchSkips();
            }
            catch (Exception ex)
            {
                StatusText = LocalizeSearchNote(ex.Message);
                return;
            }

            var filter = SelectedFilter?.Id ?? "all";
            // The selection is captured before Items is cleared, because clearing the collection
            // drops it.
            var keep = SelectedItem;
            Items.Clear();
            foreach (var cam in found)
            {
                var typeUpper = (cam.Type ?? "").Trim().ToUpperInvariant();
                // Only a Type equal to CARD after trimming and upper-casing counts as a card
                // machine; any other type, including an empty one, is treated as a camera.
                var isCard = typeUpper == "CARD";
                if (filter == "camera" && isCard) continue;
                if (filter == "card" && !isCard) continue;
                var (occupied, occupiedName) = FindOccupant(cam, isCard);
                var it = new DeviceSearchItem
                {
                    Source = cam,
                    Type = string.IsNullOrWhiteSpace(typeUpper) ? _loc["Common.Dash"] : typeUpper,
                    KindKey = isCard ? "card" : "camera",
                    KindText = isCard ? _loc["DeviceSearch.KindCard"] : _loc["DeviceSearch.KindCamera"],
                    Ip = cam.Ip ?? "",
                    Port = cam.Port,
                    SerialNo = cam.SerialNo ?? "",
                    OccupiedLaneName = occupiedName,
                    IsOccupied = occupied,
                    IsAndroidCard = isCard,
                    BoundText = occupied ? occupiedName : _loc["DeviceSearch.Unbound"],
                };
                Items.Add(it);
            }

            if (keep is not null)
            {
                // Restores the selection by matching IP and type ignoring case and serial number
                // exactly; if the device is gone or filtered out, the selection becomes null.
                SelectedItem = Items.FirstOrDefault(x =>
                    string.Equals(x.Ip, keep.Ip, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Type, keep.Type, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.SerialNo, keep.SerialNo, StringComparison.Ordinal));
            }

            // Status is overwritten only while searching, so StopSearch's final text and Apply's
            // warnings survive later filter changes.
            if (IsSearching)
                StatusText = BuildStatus(_loc["DeviceSearch.Searching"], Items.Count, skips, errors);
        }

        /// <summary>
        /// Returns the first other lane that holds the device. Card machines match only by IP
        /// against the lane's LedIp. Cameras match CameraSn first, then CameraIp. All values are
        /// trimmed and compared ignoring case. An empty IP or serial never matches. For example, a
        /// camera with serial "AB12" is occupied by a lane whose CameraSn is "ab12 ".
        /// </summary>
        private (bool Occupied, string Name) FindOccupant(CameraModel cam, bool isCard)
        {
            var ip = (cam.Ip ?? "").Trim();
            var sn = (cam.SerialNo ?? "").Trim();
            foreach (var lane in _lanes)
            {
                if (lane.WayId == _currentWayId) continue;
                if (isCard)
                {
                    if (string.IsNullOrEmpty(ip)
                        || !string.Equals((lane.LedIp ?? "").Trim(), ip, StringComparison.OrdinalIgnoreCase))
                        continue;
                    return (true, lane.Name);
                }
                if (!string.IsNullOrEmpty(sn)
                    && string.Equals((lane.CameraSn ?? "").Trim(), sn, StringComparison.OrdinalIgnoreCase))
                    return (true, lane.Name);
                if (!string.IsNullOrEmpty(ip)
                    && string.Equals((lane.CameraIp ?? "").Trim(), ip, StringComparison.OrdinalIgnoreCase))
                    return (true, lane.Name);
            }
            return (false, "");
        }

        private string BuildStatus(
            string head,
            int count,
            IReadOnlyList<string> skips,
            IReadOnlyList<string> errors)
        {
            // Example: with head "Searching" and count 5, the result is the head, " · ", and the
            // Count text formatted with 5, followed by any notes.
            var msg = head + " · " + _loc.Format("DeviceSearch.Count", count);
            return AppendNotes(msg, skips, errors);
        }

        /// <summary>在计数之后附带 SDK 失败或已跳过的厂商提示。</summary>
        private string AppendNotes(string head, IReadOnlyList<string> skips, IReadOnlyList<string> errors)
        {
            var parts = new List<string> { head };
            // At most four skip notes and then two error notes are added, which keeps the status
            // line bounded however many vendors report.
            foreach (var s in skips.Take(4))
                parts.Add(LocalizeSearchNote(s));
            foreach (var e in errors.Take(2))
                parts.Add(LocalizeSearchNote(e));
            return string.Join(" · ", parts);
        }

        private string LocalizeSearchNote(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return "";
            var key = raw.Trim();
            // Known codes map to localized texts. Any other message is checked for vendor names in
            // a fixed order, and the first match wins. If nothing matches, the raw text is shown
            // unchanged.
            var s = key switch
            {
                "QySdkMissing" => _loc["DeviceSearch.SkipQy"],
                "ZsSdkMissing" => _loc["DeviceSearch.SkipZs"],
                "HxSdkMissing" => AppendHxHint(_loc["DeviceSearch.SkipHx"]),
                "HxSdkInitFail" => AppendHxHint(_loc["DeviceSearch.SkipHxInit"]),
                "HxSearchFail" => _loc["DeviceSearch.SkipHxSearch"],
                "XltInitFail" => _loc["DeviceSearch.SkipXlt"],
                "XltSearchWarn" => _loc["DeviceSearch.SkipXltWarn"],
                _ => key.Contains("芊熠SDK", StringComparison.Ordinal)
                        ? _loc["DeviceSearch.SkipQy"]
                        : key.Contains("臻识SDK", StringComparison.Ordinal)
                          ? _loc["DeviceSearch.SkipZs"]
                          : key.Contains("华夏SDK", StringComparison.Ordinal)
                            ? AppendHxHint(_loc["DeviceSearch.SkipHx"])
                            : key.Contains("信路通", StringComparison.Ordinal)
                              ? _loc["DeviceSearch.SkipXltWarn"]
                              : raw,
            };
            return s;
        }

        /// <summary>附加华夏SDK最近一次失败原因，没有时附加缺失说明。</summary>
        private static string AppendHxHint(string head)
        {
            try
            {
                // LastFailure is used when it is non-null; otherwise the absence description is
                // used. A blank hint leaves head unchanged, and any exception also returns head,
                // so building the status never fails here.
                var hint = HxSdkLifecycle.LastFailure ?? HxSdkLifecycle.DescribeAbsence();
                return string.IsNullOrWhiteSpace(hint) ? head : head + " | " + hint;
            }
            catch
            {
                return head;
            }
        }

        [RelayCommand]
        private void Fill() => Apply(false);

        [RelayCommand]
        private void BindSave() => Apply(true);

        private void Apply(bool save)
        {
            // The checks run in order: a lane WayId above zero, a selected item, and an item not
            // held by another lane. Each failure only sets the status and keeps the dialog open.
            if (_currentWayId <= 0)
            {
                StatusText = _loc["DeviceSearch.NeedLane"];
                return;
            }
            if (SelectedItem is null)
            {
                StatusText = _loc["DeviceSearch.NeedSelect"];
                return;
            }
            if (SelectedItem.IsOccupied)
            {
                StatusText = _loc.Format("DeviceSearch.Occupied", SelectedItem.OccupiedLaneName);
                return;
            }
            // The result is recorded before StopSearch and CloseRequested, so the owner's close
            // handler can already read AppliedItem and SaveAfterApply.
            AppliedItem = SelectedItem;
            SaveAfterApply = save;
            StopSearch();
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        [RelayCommand]
        private void Close()
        {
            // Close leaves AppliedItem null, which tells the owner that nothing was chosen.
            StopSearch();
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Cleanup()
        {
            // Stops the auto-stop task, the timer and the service search without touching bound
            // properties or the status text; StopFind errors are ignored.
            _autoStop?.Cancel();
            _pollTimer.Stop();
            try { SearchService.GetInstance().StopFind(); } catch { }
        }
    }
}
