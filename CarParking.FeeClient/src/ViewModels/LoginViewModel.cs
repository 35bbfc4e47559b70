/*
 * Drives the login window by filling every visible string from the localization service, tracking
 * the chosen language and running the login command. A login calls the fee API, then the version
 * guard, then the device-ownership guard. Only when all three pass does it store the session, pass
 * it to the API client and raise LoginSucceeded. A language change sets the culture, writes it
 * into the shared options, saves them in the background and refreshes the strings. IsBusy blocks a
 * second login while one runs and keeps a refresh from overwriting the status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Services;

namespace CarParking.FeeClient.ViewModels;

public partial class LoginViewModel : ViewModelBase
{
    private readonly IFeeApiClient _api;
    private readonly FeeClientOptions _options;
    private readonly IAppSettingsService _settings;
    private readonly ILocalizationService _loc;
    /// <summary>
    /// Set only around the constructor's initial selection, so picking the current culture on load
    /// neither resets the culture nor saves settings.
    /// </summary>
    private bool _suppressLanguageSave;

    public LoginViewModel(
        IFeeApiClient api,
        FeeClientOptions options,
        IAppSettingsService settings,
        ILocalizationService loc)
    {
        _api = api;
        _options = options;
        _settings = settings;
        _loc = loc;
        Loc = loc;
        Languages = loc.Languages;

        _suppressLanguageSave = true;
        // Matches the current culture ignoring case, so "EN-us" selects "en-US"; with no match the
        // first listed language is used.
        SelectedLanguage = Languages.FirstOrDefault(l =>
            string.Equals(l.Code, loc.Culture, StringComparison.OrdinalIgnoreCase))
            ?? Languages[0];
        _suppressLanguageSave = false;

        RefreshLocalized();
        // Refreshes on any culture change, including changes made outside this view model.
        _loc.CultureChanged += (_, _) => RefreshLocalized();
    }

    public ILocalizationService Loc { get; }
    public IReadOnlyList<LanguageOption> Languages { get; }

    [ObservableProperty]
    private LanguageOption _selectedLanguage;

    [ObservableProperty]
    private string _windowTitle = "";

    [ObservableProperty]
    private string _heading = "";

    [ObservableProperty]
    private string _subtitle = "";

    [ObservableProperty]
    private string _userNameLabel = "";

    [ObservableProperty]
    private string _passwordLabel = "";

    [ObservableProperty]
    private string _userNameWatermark = "";

    [ObservableProperty]
    private string _passwordWatermark = "";

    [ObservableProperty]
    private string _languageLabel = "";

    [ObservableProperty]
    private string _settingsButtonText = "";

    [ObservableProperty]
    private string _loginButtonText = "";

    [ObservableProperty]
    private string _userName = "admin";

    [ObservableProperty]
    private string _password = "";

    [ObservableProperty]
    private string _statusText = "";

    [ObservableProperty]
    private bool _isBusy;

    public string SessionUserName { get; private set; } = "";
    public string SessionToken { get; private set; } = "";

    public event EventHandler? LoginSucceeded;
    public event EventHandler? OpenSettingsRequested;

    partial void OnSelectedLanguageChanged(LanguageOption? value)
    {
        // A null selection and the constructor's initial pick are ignored.
        if (value is null || _suppressLanguageSave)
        {
            return;
        }

        _loc.SetCulture(value.Code);
        _options.Language = value.Code;
        // The save is not awaited, so the UI updates at once; a failed save is swallowed inside
        // PersistLanguageAsync.
        _ = PersistLanguageAsync(value.Code);
        RefreshLocalized();
    }

    private async Task PersistLanguageAsync(string code)
    {
        try
        {
            _options.Language = code;
            await _settings.SaveAsync(_options).ConfigureAwait(true);
        }
        catch
        {
            // 语言偏好持久化失败不影响主流程
        }
    }

    private void RefreshLocalized()
    {
        WindowTitle = _loc["App.LoginTitle"];
        Heading = _loc["Login.Heading"];
        Subtitle = _loc["Login.Subtitle"];
        UserNameLabel = _loc["Login.UserName"];
        PasswordLabel = _loc["Login.Password"];
        UserNameWatermark = _loc["Login.UserNameWatermark"];
        PasswordWatermark = _loc["Login.PasswordWatermark"];
        LanguageLabel = _loc["Login.Language"];
        SettingsButtonText = _loc["Login.Settings"];
        LoginButtonText = _loc["Login.Login"];

        // During a login the status shows its progress or result, so a language switch leaves it
        // alone; otherwise it shows the hint with the API base URL.
        if (!IsBusy)
        {
            StatusText = _loc.Format("Login.Hint", _options.ApiBaseUrl);
        }
    }

    [RelayCommand]
    private async Task LoginAsync()
    {
        // A second invocation while one is in progress returns at once.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        StatusText = _loc["Login.LoggingIn"];

        try
        {
            // Only the user name is trimmed; the password is sent as typed.
            var result = await _api.LoginAsync(UserName.Trim(), Password).ConfigureAwait(true);
            if (!result.Status)
            {
                // A server message with text wins; a blank or missing one falls back to the
                // localized failure text.
                StatusText = string.IsNullOrWhiteSpace(result.Message)
                    ? _loc["Login.Failed"]
                    : result.Message;
                return;
            }

            // On failure the guard's explanation becomes the status and no session is set.
            if (!ClientVersionGuard.TryValidate(result.MinClientVersion, ClientVersionInfo.Current, out var versionBlock))
            {
                StatusText = versionBlock;
                return;
            }

            if (!DeviceOwnershipGuard.TryValidate(
                result.DeviceOwnership,
                _options,
                result.CallbackTokenRequired,
                out var ownershipBlock,
                result.CallbackTokenFingerprint))
            {
                StatusText = ownershipBlock;
                return;
            }

            // The session is stored only after every check passes, and the API client gets the
            // same trimmed name and token before listeners are notified.
            SessionUserName = UserName.Trim();
            SessionToken = result.Token;
            _api.SetSession(SessionUserName, SessionToken);
            StatusText = _loc["Login.Success"];
            LoginSucceeded?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            // Runs on every exit, including early returns and exceptions from the API call.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void OpenSettings()
    {
        // Only raises the event; its listener is responsible for opening the settings screen.
        OpenSettingsRequested?.Invoke(this, EventArgs.Empty);
    }
}
