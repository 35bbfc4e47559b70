/*
 * Runs the cashier's lane actions and keeps the lane list in step with the server, local camera
 * devices and live SignalR/MQTT pushes. Commands resolve a target lane through EnsureWay, call the
 * API and/or the local device layer, and write the outcome to StatusText, using IsBusy while a
 * call is in flight. Where local device mode is on, local open, close and capture are tried around
 * the server call, and FallbackToApi decides whether a failed local attempt ends the action or
 * continues to the API. SoftRefreshWaysAsync rebuilds Ways from the server in place, so the
 * selection and SDK preview state survive. Push and device events are all marshalled onto the
 * Avalonia UI thread before they touch Ways or bound properties.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Device;
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

public partial class MainViewModel : ViewModelBase
{
    [RelayCommand]
    private async Task RecalcAsync()
    {
        if (SelectedWay == null)
        {
            StatusText = _loc["Common.SelectWayFirst"];
            return;
        }

        if (!SelectedWay.HasCarNo)
        {
            StatusText = _loc["Status.RecalcNoPlate"];
            return;
        }

        if (IsBusy)
            return;

        IsBusy = true;
        StatusText = _loc.Format("Status.Recalcing", SelectedWay.CarNo);
        try
        {
            // The lane id is captured before the await because SelectedWay can change while the
            // server call is running.
            var wayId = SelectedWay.Id;
            var (ok, message, data) = await _api.RecalcAsync(wayId).ConfigureAwait(true);
            StatusText = message;
            if (!ok)
                return;

            if (data != null)
            {
                // Data is applied only if the same lane is still selected. Each field overwrites
                // only when it is meaningful: a NeedPayMoney of 0 sets the amount to 0, while -1
                // leaves the current amount as it is.
                if (SelectedWay?.Id == wayId)
                {
                    if (data.NeedPayMoney >= 0)
                        SelectedWay.AmountWaitPay = data.NeedPayMoney;
                    if (!string.IsNullOrWhiteSpace(data.CardName))
                        SelectedWay.CarType = data.CardName;
                    if (data.CarTypeId > 0)
                        SelectedWay.CarTypeId = data.CarTypeId;
                    if (!string.IsNullOrWhiteSpace(data.CarNo))
                        SelectedWay.CarNo = data.CarNo;
                }
            }

            // The soft refresh runs after the direct patch, so the server's lane list has the
            // final say on every field.
            await SoftRefreshWaysAsync().ConfigureAwait(true);

            // A local open is attempted only when the server asks the client to open and local
            // device mode is on. On success the status is replaced; on failure a note is posted
            // instead.
            if (data?.RequireClientOpen == true && IsLocalDeviceMode)
            {
                var localOpened = await _devices.TryOpenGateAsync(wayId).ConfigureAwait(true);
                if (localOpened)
                    StatusText = _loc.Format("Status.LocalOpenOk", message!);
                else
                    AppendStatus(_loc["Status.RecalcNeedOpenFail"]);
            }

            // The extras are loaded for whatever lane is selected now, which may differ from
            // wayId.
            if (SelectedWay != null)
                await LoadDetailExtrasAsync(SelectedWay).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusText = _loc.Format("Status.RecalcFail", ex.Message);
        }
        finally
        {
            IsBusy = false;
            NotifyPassAvailability();
        }
    }

    /// <summary>
    /// Opens the gate and returns the server's status. Exceptions from the API propagate to the
    /// caller, and the finally block still clears IsBusy. Trace: local mode, a usable camera, type
    /// 0, no required reason and a non-blank reason make a local open come first, reported as
    /// "manual_first". If that fails and FallbackToApi is off, the method returns false without
    /// calling the API.
    /// </summary>
    public async Task<bool> ExecuteOpenAsync(int type, string? reason, string? remark)
    {
        if (SelectedWay == null) return false;

        IsBusy = true;
        try
        {
            // A usable local camera needs three things: the lane flag, a camera IP, and a camera
            // registered in the device layer for that lane.
            var hasLocalCamera = SelectedWay.HasCamera == 1
                                 && !string.IsNullOrWhiteSpace(SelectedWay.CameraIp)
                                 && _devices.GetCamera(SelectedWay.Id) != null;
            var apiReasonProvided = !string.IsNullOrWhiteSpace(reason);
            var canTryLocalOpenBeforeApi = IsLocalDeviceMode
                                           && hasLocalCamera
                                           && (type == 0 || type == 2)
                                           && !_parkUi.RequireOpenReason
                                           && apiReasonProvided;
            var localOpened = false;
            if (canTryLocalOpenBeforeApi)
            {
                localOpened = await _devices.TryOpenGateAsync(SelectedWay.Id).ConfigureAwait(true);
                await ReportLocalOpenResultAsync(SelectedWay, localOpened, "manual_first").ConfigureAwait(true);
                if (!localOpened && !FallbackToApi)
                {
                    StatusText = _loc["Status.LocalOpenFail"];
                    return false;
                }
            }

            var result = await _api.OpenAsync(SelectedWay.Id, type, reason, remark).ConfigureAwait(true);
            // When the server reply names a missing open reason, _parkUi.Apply is called before
            // the status is chosen.
            if (IsMissingOpenReason(result.Message))
                _parkUi.Apply(_parkUi.ShowTodayIncome, 1);
            // If the gate already opened locally, the API result only changes the wording. A
            // failed API call after a local open is shown as the accounting message, not as a
            // failure.
            if (localOpened)
            {
                StatusText = result.Status
                    ? _loc.Format("Status.LocalOpenOkThenMsg", result.Message!)
                    : _loc.Format("Status.LocalOpenedAccounting", result.Message!);
            }
            else
            {
                StatusText = IsMissingOpenReason(result.Message)
                    ? _loc["OpenGate.ReasonRequiredTip"]
                    : result.Message!;

                // With no local-first open, a successful API call is followed by a local open,
                // except for type 4. The failure note is posted when FallbackToApi is off, or when
                // a local-first attempt was possible and has already failed once.
                if (IsLocalDeviceMode && hasLocalCamera && result.Status && type != 4)
                {
                    var opened = await _devices.TryOpenGateAsync(SelectedWay.Id).ConfigureAwait(true);
                    await ReportLocalOpenResultAsync(SelectedWay, opened, "manual_after_api").ConfigureAwait(true);
                    if (opened)
                        StatusText = _loc.Format("Status.LocalOpenOk", result.Message!);
                    else if (!FallbackToApi || canTryLocalOpenBeforeApi)
                        AppendStatus(_loc["Status.ApiOkLocalOpenFail"]);
                }
            }

            if (result.Status)
                await SoftRefreshWaysAsync().ConfigureAwait(true);

            return result.Status;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Matches the server message against three fixed phrases: the first case-sensitively, the
    /// other two ignoring case. A null or blank message never counts as missing reason.
    /// </summary>
    private static bool IsMissingOpenReason(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return false;
        return message.Contains("请填写开闸原因", StringComparison.Ordinal)
               || message.Contains("开闸原因必填", StringComparison.OrdinalIgnoreCase)
               || message.Contains("open reason", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reports the local open result to the callback service only in local device mode. The mark is
    /// "local_open_ok|" or "local_open_fail|" followed by the source, for example
    /// "local_open_fail|manual_after_api". A null camera IP is sent as an empty string.
    /// </summary>
    private Task ReportLocalOpenResultAsync(WayInfo way, bool success, string source)
    {
        if (!IsLocalDeviceMode)
            return Task.CompletedTask;
        var mark = success ? $"local_open_ok|{source}" : $"local_open_fail|{source}";
        return _callback.ReportDataAsync(way.Id, way.ParkId, way.CameraIp ?? "", mark, way.CarNo);
    }

    [RelayCommand]
    private async Task CloseGateAsync(WayInfo? way)
    {
        if (!EnsureWay(way)) return;

        if (ConfirmAsync != null && !await ConfirmAsync(_loc["Way.CloseGateConfirmTitle"], _loc.Format("Way.CloseGateConfirmMessage", SelectedWay!.Name)).ConfigureAwait(true))
            return;

        // A local close is tried first when the lane has a camera flag and an IP.
        if (IsLocalDeviceMode && SelectedWay!.HasCamera == 1 && !string.IsNullOrWhiteSpace(SelectedWay.CameraIp))
        {
            var local = await _devices.TryCloseGateAsync(SelectedWay.Id).ConfigureAwait(true);
            if (local)
            {
                StatusText = _loc["Status.LocalCloseDone"];
                // After a successful local close with fallback on, the server close is started
                // without waiting, and its result is never read.
                if (FallbackToApi)
                    _ = _api.CloseAsync(SelectedWay.Id);
                return;
            }

            if (!FallbackToApi)
            {
                StatusText = _loc["Status.LocalCloseFail"];
                return;
            }
        }

        var api = await _api.CloseAsync(SelectedWay!.Id).ConfigureAwait(true);
        StatusText = api.Message!;
        // After a successful API close, the local close sync checks only the camera flag, not the
        // IP, and a failed sync leaves the API message in place.
        if (IsLocalDeviceMode && SelectedWay.HasCamera == 1 && api.Status)
        {
            var sync = await _devices.TryCloseGateAsync(SelectedWay.Id).ConfigureAwait(true);
            if (sync)
                StatusText = _loc.Format("Status.ApiMsgLocalCloseOk", api.Message!);
        }
    }

    [RelayCommand]
    private async Task TriggerAsync(WayInfo? way)
    {
        if (!EnsureWay(way)) return;

        if (IsLocalDeviceMode)
        {
            var local = await _devices.TryTriggerAsync(SelectedWay!.Id).ConfigureAwait(true);
            if (local)
            {
                StatusText = _loc["Status.LocalCaptureDone"];
                return;
            }

            if (!FallbackToApi)
            {
                StatusText = _loc["Status.LocalCaptureFail"];
                return;
            }
        }

        var api = await _api.TriggerAsync(SelectedWay!.Id).ConfigureAwait(true);
        StatusText = api.Message!;
        if (IsLocalDeviceMode && api.Status)
        {
            var local = await _devices.TryTriggerAsync(SelectedWay.Id).ConfigureAwait(true);
            if (local)
                StatusText = _loc.Format("Status.ApiMsgLocalCaptureOk", api.Message!);
        }
    }

    [RelayCommand]
    private async Task TeamModeAsync(WayInfo? way)
    {
        if (!EnsureWay(way)) return;

        // The lane is captured so the request goes to the lane it was made for, even if the
        // selection changes during the await.
        var target = SelectedWay!;
        IsBusy = true;
        try
        {
            var result = await _api.TeamAsync(target.Id).ConfigureAwait(true);
            StatusText = result.Message!;
            if (!result.Status) return;

            // The server toggles IsLock; the lanes are read back rather than flipped here, because
            // the lane's live push may already have brought the new state.
            await SoftRefreshWaysAsync().ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void RequestModifyPlate(WayInfo? way)
    {
        if (!EnsureWay(way)) return;
        ModifyPlateRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task ClearWayAsync(WayInfo? way)
    {
        if (!EnsureWay(way)) return;

        // The confirmation names the lane's plate, or a generic "current" text when the plate is
        // blank.
        if (ConfirmAsync != null
            && !await ConfirmAsync(_loc["Way.ClearCarConfirmTitle"], _loc.Format("Way.ClearCarConfirmMessage", SelectedWay!.Name, string.IsNullOrWhiteSpace(SelectedWay.CarNo) ? _loc["Way.ClearCarCurrent"] : SelectedWay.DisplayCarNo)).ConfigureAwait(true))
            return;

        // If the API call throws, the exception leaves the method and the refresh is skipped. A
        // call that returns a failed status still refreshes.
        await RunWayAction(() => _api.ClearAsync(SelectedWay!.Id)).ConfigureAwait(true);
        await SoftRefreshWaysAsync().ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task ToggleAllowEnterAsync(WayInfo? way)
    {
        if (!EnsureWay(way)) return;
        var target = SelectedWay!;
        // IsAllowEnter 0 sends allow=true. Any other value, such as 1, sends allow=false.
        var allow = target.IsAllowEnter == 0;
        await RunWayAction(() => _api.SetAllowEnterAsync(target.Id, allow)).ConfigureAwait(true);
        await SoftRefreshWaysAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Merges the server's lane list into Ways in place, not by replacing the collection: existing
    /// WayInfo objects are updated, stale ones removed and new ones appended. On a failed fetch the
    /// server error is shown only if it is non-blank, and Ways is left untouched.
    /// </summary>
    public async Task SoftRefreshWaysAsync()
    {
        try
        {
            var (ok, err, ways) = await _api.GetWaysAsync().ConfigureAwait(true);
            if (!ok)
            {
                if (!string.IsNullOrWhiteSpace(err))
                    StatusText = err;
                return;
            }

            var selectedId = SelectedWay?.Id;
            // Lanes are keyed by Id, or by WayId when Id is 0 or less. Two lanes with the same key
            // make ToDictionary throw, and that is reported through the catch as a refresh
            // failure.
            var byId = ways.ToDictionary(w => w.Id > 0 ? w.Id : w.WayId);

            // The loop runs over a snapshot because it removes items from Ways while iterating.
            foreach (var existing in Ways.ToList())
            {
                if (byId.TryGetValue(existing.Id, out var dto))
                {
                    // The SDK preview flags and the selection mark are saved before Apply and
                    // restored afterwards, so a refresh does not reset a running SDK video host.
                    // Blank saved strings are not restored.
                    var sdk = existing.UseSdkVideoHost;
                    var ps = existing.PreviewStatus;
                    var pm = existing.PreviewMode;
                    var sel = existing.IsSelected;
                    existing.Apply(dto);
                    if (sdk)
                    {
                        existing.UseSdkVideoHost = true;
                        if (!string.IsNullOrWhiteSpace(ps))
                            existing.PreviewStatus = ps;
                        if (!string.IsNullOrWhiteSpace(pm))
                            existing.PreviewMode = pm;
                    }

                    existing.IsSelected = sel;
                    // Each matched entry is removed from the dictionary, so whatever remains
                    // afterwards is a lane new to the client.
                    byId.Remove(existing.Id);
                }
                else
                {
                    Ways.Remove(existing);
                }
            }

            foreach (var dto in byId.Values)
            {
                var added = new WayInfo();
                added.Apply(dto);
                Ways.Add(added);
            }

            WayGridColumns = CalcGridColumns(Ways.Count);
            // The previously selected id is kept if it still exists; otherwise the first lane is
            // selected, or null when the list is empty.
            var keep = Ways.FirstOrDefault(w => w.Id == selectedId) ?? Ways.FirstOrDefault();
            if (SelectedWay != keep)
                SelectedWay = keep;
            else
                SyncCurrent(SelectedWay!);

            // Camera sync, space, income and realtime group joins are started without waiting, so
            // their failures do not reach this catch.
            _ = SyncCamerasInBackgroundAsync();
            _ = RefreshSpaceAsync();
            _ = RefreshTodayIncomeAsync();
            _ = JoinRealtimeGroupsAsync();
        }
        catch (Exception ex)
        {
            AppendStatus(_loc.Format("Status.RefreshWayFail", ex.Message));
        }
    }

    /// <summary>
    /// Works only in local device mode and swallows every exception. With no argument it uses the
    /// selected lane's id, which may be null.
    /// </summary>
    public void RestartSdkVideo(int? wayId = null)
    {
        if (!IsLocalDeviceMode)
            return;
        try
        {
            _devices.RestartSdkPlay(wayId ?? SelectedWay?.Id);
        }
        catch
        {
        }
    }

    [RelayCommand]
    private void RequestAddCar(WayInfo? way)
    {
        if (way != null)
            SelectedWay = way;
        AddCarRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void RequestRecords() => RecordsRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void RequestCars() => CarsRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void RequestWorkInfo() => WorkInfoRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void OpenLaneConfig() => LaneConfigRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void OpenSettings() => OpenSettingsRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void Logout() => LogoutRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void LockScreen() => LockScreenRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Any lane passed as a command parameter becomes the selection as a side effect, before the
    /// null check runs.
    /// </summary>
    private bool EnsureWay(WayInfo? way)
    {
        if (way != null)
            SelectedWay = way;
        if (SelectedWay == null)
        {
            StatusText = _loc["Common.SelectWayFirst"];
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows the result message while IsBusy is set. Exceptions pass through to the caller after
    /// IsBusy is cleared.
    /// </summary>
    private async Task RunWayAction(Func<Task<ApiResult>> action)
    {
        IsBusy = true;
        try
        {
            var result = await action().ConfigureAwait(true);
            StatusText = result.Message!;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Skipped when SignalR is off or mock mode is on. Every lane id currently in Ways is joined,
    /// so lanes added by a refresh are covered.
    /// </summary>
    private async Task JoinRealtimeGroupsAsync()
    {
        if (!_options.UseSignalR || _options.UseMock)
            return;
        try
        {
            await _realtime.JoinGroupsAsync(Ways.Select(w => w.Id)).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            AppendStatus(_loc.Format("Status.SignalRJoinFail", ex.Message));
        }
    }

    /// <summary>
    /// Mock mode skips both channels. SignalR and MQTT connect independently, so a failure in one
    /// is only reported and does not stop the other.
    /// </summary>
    private async Task ConnectRealtimeAsync()
    {
        if (_options.UseMock)
        {
            AppendStatus(_loc["Status.MockSkipRealtime"]);
            return;
        }

        if (_options.UseSignalR)
        {
            try
            {
                await _realtime.ConnectAsync().ConfigureAwait(true);
                await JoinRealtimeGroupsAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                AppendStatus(_loc.Format("Status.SignalRNotConnected", ex.Message));
            }
        }

        if (_options.UseMqtt)
        {
            try
            {
                await _mqtt.ConnectAsync().ConfigureAwait(true);
                await _mqtt.SubscribeAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                AppendStatus(_loc.Format("Status.MqttNotConnected", ex.Message));
            }
        }
    }

    private void OnRealtimeStatus(object? sender, string msg)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // _realtimeConnectedEver is only ever set to true here, so once a connection has been
            // seen it stays latched.
            IsRealtimeConnected = _realtime.IsConnected;
            if (_realtime.IsConnected)
                _realtimeConnectedEver = true;
            RefreshConnectionBadge();
            StatusText = msg;
            RefreshOfflineBadge();
        });
    }

    /// <summary>
    /// The hub raises Reconnected on a pool thread, so the reload is posted to the UI thread, where
    /// Ways and the bound state live.
    /// </summary>
    private void OnRealtimeReconnected(object? sender, EventArgs e) =>
        Dispatcher.UIThread.Post(RefreshAfterReconnect);

    /// <summary>
    /// An async void method, so every exception is caught inside; otherwise it would escape on the
    /// UI context. Lanes are reloaded before groups are rejoined, so the join covers the fresh list.
    /// </summary>
    private async void RefreshAfterReconnect()
    {
        try
        {
            await RefreshWaysAsync().ConfigureAwait(true);
            await JoinRealtimeGroupsAsync().ConfigureAwait(true);
            RefreshOfflineBadge();
            AppendStatus(_loc.Format("Status.ReconnectedRefreshed", _offlineQueue.PendingCount));
        }
        catch (Exception ex)
        {
            AppendStatus(_loc.Format("Status.ReconnectRefreshFail", ex.Message));
        }
    }

    /// <summary>
    /// Adds the offline-queue suffix to the status only once while the queue is non-empty. Example:
    /// pending 3 tags the status once, and later calls with 2 or 5 do not add it again; the tag
    /// resets only when the count reaches 0.
    /// </summary>
    private void RefreshOfflineBadge()
    {
        OfflinePendingCount = _offlineQueue.PendingCount;
        if (OfflinePendingCount > 0 && !string.IsNullOrWhiteSpace(StatusText) && !_offlineQueueTagged)
        {
            StatusText += _loc.Format("Status.OfflineQueueSuffix", OfflinePendingCount);
            _offlineQueueTagged = true;
        }

        if (OfflinePendingCount == 0)
            _offlineQueueTagged = false;
    }

    private void OnCameraPreview(object? sender, CameraPreviewEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            Ways.FirstOrDefault(w => w.Id == e.WayId)?.SetPreviewJpeg(e.JpegBytes);
        });
    }

    private void OnCameraStatus(object? sender, CameraStatusEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var way = Ways.FirstOrDefault(w => w.Id == e.WayId);
            if (way != null)
                way.PreviewStatus = e.Status;
        });
    }

    private void OnLocalPlate(object? sender, PlateRecognizedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var way = Ways.FirstOrDefault(w => w.Id == e.WayId);
            if (way == null) return;

            way.CarNo = e.CarNo;
            if (SelectedWay?.Id == way.Id)
                SyncCurrent(way);

            StatusText = _loc.Format("Status.PreviewPlate", way.Name, e.CarNo);
        });
    }

    /// <summary>
    /// Any non-blank device status switches the lane to SDK preview mode. The status line is posted
    /// even when no lane matches.
    /// </summary>
    private void OnDeviceStatus(object? sender, DeviceStatusEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var way = Ways.FirstOrDefault(w => w.Id == e.WayId);
            if (way != null && !string.IsNullOrWhiteSpace(e.Status))
            {
                way.PreviewStatus = e.Status;
                way.UseSdkVideoHost = true;
                way.PreviewMode = "SDK";
            }

            AppendStatus(_loc.Format("Status.DeviceStatus", e.WayId, e.Status));
        });
    }

    /// <summary>
    /// Applies the result of a locally recognised plate to its lane. A due amount is only taken
    /// when it is above 0 here, whereas RecalcAsync also accepts 0.
    /// </summary>
    private void OnPlateHandled(object? sender, LocalPlateHandledEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var way = Ways.FirstOrDefault(w => w.Id == e.Plate.WayId);
            if (way != null)
            {
                way.CarNo = e.Plate.PlateNo;
                if (e.Result.NeedPayMoney > 0)
                    way.AmountWaitPay = e.Result.NeedPayMoney;
                if (!string.IsNullOrWhiteSpace(e.Result.Remark))
                    way.Remark = e.Result.Remark;
                // Code 2 or CarTypeId -2 both force CarTypeId -2, with the card name or the
                // localized "Cars.CardTypeBlack" text as the type.
                if (e.Result.Code == 2 || e.Result.CarTypeId == -2)
                {
                    way.CarTypeId = -2;
                    way.CarType = !string.IsNullOrWhiteSpace(e.Result.CardName) ? e.Result.CardName! : _loc["Cars.CardTypeBlack"];
                }
                else if (!string.IsNullOrWhiteSpace(e.Result.CardName))
                {
                    way.CarType = e.Result.CardName!;
                    if (e.Result.CarTypeId > 0)
                        way.CarTypeId = e.Result.CarTypeId;
                }
                if (SelectedWay?.Id == way.Id)
                    SyncCurrent(way);
            }

            var openHint = e.Result.IsOpen ? _loc["Status.OpenHintLocal"] : "";
            var ledHint = (!string.IsNullOrWhiteSpace(e.Result.Display)
                           || !string.IsNullOrWhiteSpace(e.Result.Voice))
                ? _loc["Status.LedHintLocal"]
                : "";
            // A duplicate report counts as reported, just like a successful one.
            StatusText = (e.Result.Ok || e.Result.Duplicate)
                ? _loc.Format("Status.PlateReported", e.Plate.PlateNo, openHint, ledHint)
                : _loc.Format("Status.PlateReportFail", e.Result.Message!);
            RefreshOfflineBadge();
        });
    }

    private void OnSignalRWay(object? sender, WayRealtimeMessage msg)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var way = Ways.FirstOrDefault(w => w.Id == msg.Id);
            if (way == null) return;
            way.ApplySignalR(msg);
            if (SelectedWay?.Id == way.Id)
                SyncCurrent(way);
            StatusText = _loc.Format("Status.RealtimeUpdate", way.Name, way.DisplayCarNo);
        });
    }

    private void OnSignalRSpace(object? sender, SpaceRealtimeMessage msg)
    {
        Dispatcher.UIThread.Post(() => ApplySpace(msg.Total, msg.Used, msg.Remain));
    }

    /// <summary>
    /// MQTT messages are partial updates: a null field leaves the lane's current value unchanged.
    /// </summary>
    private void OnMqttWayMessage(object? sender, WayMqttMessage msg)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var way = Ways.FirstOrDefault(w => w.Id == msg.WayId);
            if (way == null) return;
            if (msg.CarNo != null)
                way.CarNo = msg.CarNo;
            if (msg.CarType != null)
                way.CarType = msg.CarType;
            if (msg.AmountWaitPay != null)
                way.AmountWaitPay = msg.AmountWaitPay.Value;
            if (msg.Remark != null)
                way.Remark = msg.Remark;
            if (SelectedWay?.Id == way.Id)
                SyncCurrent(way);
            StatusText = _loc.Format("Status.MqttUpdate", way.Name);
        });
    }

    /// <summary>
    /// Replaces StatusText rather than appending to it, and is posted to the UI thread. Because the
    /// post is queued, it lands after any StatusText assignment made later in the same synchronous
    /// run on the UI thread, and so overrides it.
    /// </summary>
    private void AppendStatus(string msg)
    {
        Dispatcher.UIThread.Post(() => StatusText = msg);
    }
}
