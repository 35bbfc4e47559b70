/*
 * Holds the state of the operator lock screen. The constructor fills the localized labels and the
 * initial status text. UnlockAsync checks the input and asks the server to unlock with the user
 * name, token and typed password. On success it sets Unlocked and raises CloseRequested so the
 * view can close the window.
 */
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

public partial class LockScreenViewModel : ViewModelBase
{
    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;
    private readonly string _token;

    [ObservableProperty]
    private string _windowTitle = "";

    [ObservableProperty]
    private string _heading = "";

    [ObservableProperty]
    private string _hint = "";

    [ObservableProperty]
    private string _operatorWatermark = "";

    [ObservableProperty]
    private string _passwordWatermark = "";

    [ObservableProperty]
    private string _unlockButtonText = "";

    [ObservableProperty]
    private string _password = "";

    [ObservableProperty]
    private string _statusText = "";

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// A null user name becomes empty and the name is trimmed. A null token becomes empty.
    /// </summary>
    public LockScreenViewModel(IFeeApiClient api, ILocalizationService loc, string? userName, string? token)
    {
        _api = api;
        _loc = loc;
        UserName = userName?.Trim() ?? "";
        _token = token ?? "";
        StatusText = _loc["Lock.StatusLocked"];
        RefreshLabels();
    }

    public string UserName { get; }

    /// <summary>解锁成功后为 true。</summary>
    public bool Unlocked { get; private set; }

    public event EventHandler? CloseRequested;

    private void RefreshLabels()
    {
        WindowTitle = _loc["Lock.Title"];
        Heading = _loc["Lock.Heading"];
        Hint = _loc["Lock.Hint"];
        OperatorWatermark = _loc["Lock.OperatorWatermark"];
        PasswordWatermark = _loc["Lock.PasswordWatermark"];
        UnlockButtonText = _loc["Lock.Unlock"];
    }

    [RelayCommand]
    private async Task UnlockAsync()
    {
        // Ignores repeat clicks while a request is still awaited, so only one unlock call runs at
        // a time.
        if (IsBusy)
            return;
        // A blank user name means the session is unusable, so the server is never called.
        if (string.IsNullOrWhiteSpace(UserName))
        {
            StatusText = _loc["Lock.SessionInvalid"];
            return;
        }

        if (string.IsNullOrWhiteSpace(Password))
        {
            StatusText = _loc["Lock.NeedPassword"];
            return;
        }

        IsBusy = true;
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the status and busy updates
            // below run there.
            var r = await _api.UnlockAsync(UserName, _token, Password).ConfigureAwait(true);
            // The server's own message wins; only a blank one falls back to the localized success
            // or failure text.
            StatusText = string.IsNullOrWhiteSpace(r.Message)
                ? (r.Status ? _loc["Lock.UnlockOk"] : _loc["Lock.UnlockFail"])
                : r.Message;
            if (r.Status)
            {
                // Unlocked is set before the event, so handlers already see it as true.
                Unlocked = true;
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
        }
        finally
        {
            // Runs even if the call throws, so the screen is never stuck busy; the exception still
            // propagates.
            IsBusy = false;
        }
    }
}
