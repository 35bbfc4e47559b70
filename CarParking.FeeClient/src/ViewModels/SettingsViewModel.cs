/*
 * Backs the settings screen. The constructor copies the shared FeeClientOptions into bindable
 * fields and fills the labels from the localization service, refreshing them whenever its culture
 * changes. SaveAsync checks the port, stores a new options object, copies its values back into the
 * shared instance, and applies the chosen culture and theme. Theme and language also take effect
 * as soon as they are changed, before any save.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CarParking.FeeClient.Configuration;
using System.Collections.Generic;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Services;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Styling;

namespace CarParking.FeeClient.ViewModels;

public partial class SettingsViewModel : ViewModelBase
{
    private readonly IAppSettingsService _settings;
    private readonly FeeClientOptions _liveOptions;
    private readonly ILocalizationService _loc;
    /// <summary>
    /// Set only while LoadFrom picks the first language, so that this selection does not call
    /// SetCulture.
    /// </summary>
    private bool _suppressLanguageEvent;

    public SettingsViewModel(IAppSettingsService settings, FeeClientOptions liveOptions, ILocalizationService loc)
    {
        _settings = settings;
        _liveOptions = liveOptions;
        _loc = loc;
        Loc = loc;
        Languages = loc.Languages;
        LoadFrom(liveOptions);
        RefreshLocalized();
        // Labels follow every culture change, including changes made through the language picker
        // before saving.
        _loc.CultureChanged += (_, _) => RefreshLocalized();
    }

    public ILocalizationService Loc { get; }
    public IReadOnlyList<LanguageOption> Languages { get; }

    [ObservableProperty] private string _windowTitle = "";
    [ObservableProperty] private string _heading = "";
    [ObservableProperty] private string _apiBaseUrlLabel = "";
    [ObservableProperty] private string _mqttHostLabel = "";
    [ObservableProperty] private string _mqttPortLabel = "";
    [ObservableProperty] private string _mqttTopicLabel = "";
    [ObservableProperty] private string _useSignalRText = "";
    [ObservableProperty] private string _useMqttText = "";
    [ObservableProperty] private string _useMockText = "";
    [ObservableProperty] private string _darkThemeText = "";
    [ObservableProperty] private string _languageLabel = "";
    [ObservableProperty] private string _closeButtonText = "";
    [ObservableProperty] private string _saveButtonText = "";

    [ObservableProperty] private string _apiBaseUrl = "";
    [ObservableProperty] private string _mqttHost = "";
    [ObservableProperty] private string _mqttPortText = "1883";
    [ObservableProperty] private string _mqttTopic = "";
    [ObservableProperty] private bool _useMock;
    [ObservableProperty] private bool _useSignalR = true;
    [ObservableProperty] private bool _useMqtt;
    [ObservableProperty] private bool _useDarkTheme = true;
    [ObservableProperty] private LanguageOption? _selectedLanguage;
    [ObservableProperty] private string _statusText = "";

    public event EventHandler? CloseRequested;

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Accepts only 1 to 65535: "abc", "0" or "70000" set the status message, and nothing is
        // saved or applied.
        if (!int.TryParse(MqttPortText, out var port) || port <= 0 || port > 65535)
        {
            StatusText = _loc["Settings.InvalidPort"];
            return;
        }

        var lang = SelectedLanguage?.Code ?? _liveOptions.Language;
        var next = new FeeClientOptions
        {
            ApiBaseUrl = ApiBaseUrl.Trim().TrimEnd('/'),
            MqttHost = MqttHost.Trim(),
            MqttPort = port,
            MqttTopic = MqttTopic.Trim(),
            UseMock = UseMock,
            UseSignalR = UseSignalR,
            UseMqtt = UseMqtt,
            Theme = UseDarkTheme ? "Dark" : "Light",
            Language = lang,
            Camera = _liveOptions.Camera,
            Device = _liveOptions.Device
        };

        // Resumes on the captured context so the property and theme updates below run where the
        // command started. If saving throws, the live options stay untouched.
        await _settings.SaveAsync(next).ConfigureAwait(true);

        // The shared instance is updated field by field rather than replaced, so every holder of
        // this reference sees the new values.
        _liveOptions.ApiBaseUrl = next.ApiBaseUrl;
        _liveOptions.MqttHost = next.MqttHost;
        _liveOptions.MqttPort = next.MqttPort;
        _liveOptions.MqttTopic = next.MqttTopic;
        _liveOptions.UseMock = next.UseMock;
        _liveOptions.UseSignalR = next.UseSignalR;
        _liveOptions.UseMqtt = next.UseMqtt;
        _liveOptions.Theme = next.Theme;
        _liveOptions.Language = next.Language;

        _loc.SetCulture(next.Language);
        ApplyTheme(UseDarkTheme);
        // Read after SetCulture, so the message appears in the newly chosen language.
        StatusText = _loc["Settings.Saved"];
        RefreshLocalized();
    }

    [RelayCommand]
    private void Close()
    {
        // Only raises the event; closing the window is left to whoever subscribes.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void LoadFrom(FeeClientOptions o)
    {
        ApiBaseUrl = o.ApiBaseUrl;
        MqttHost = o.MqttHost;
        MqttPortText = o.MqttPort.ToString();
        MqttTopic = o.MqttTopic;
        UseMock = o.UseMock;
        UseSignalR = o.UseSignalR;
        UseMqtt = o.UseMqtt;
        // Any theme other than "Light", in any casing, counts as dark, including an empty value.
        UseDarkTheme = !string.Equals(o.Theme, "Light", StringComparison.OrdinalIgnoreCase);
        _suppressLanguageEvent = true;
        // The selection follows the service's current culture, not o.Language, and falls back to
        // the first entry, so Languages must not be empty.
        SelectedLanguage = Languages.FirstOrDefault(l => string.Equals(l.Code, _loc.Culture, StringComparison.OrdinalIgnoreCase))
                           ?? Languages[0];
        _suppressLanguageEvent = false;
    }

    private void RefreshLocalized()
    {
        WindowTitle = _loc["Settings.Title"];
        Heading = _loc["Settings.Heading"];
        ApiBaseUrlLabel = _loc["Settings.ApiBaseUrl"];
        MqttHostLabel = _loc["Settings.MqttHost"];
        MqttPortLabel = _loc["Settings.MqttPort"];
        MqttTopicLabel = _loc["Settings.MqttTopic"];
        UseSignalRText = _loc["Settings.UseSignalR"];
        UseMqttText = _loc["Settings.UseMqtt"];
        UseMockText = _loc["Settings.UseMock"];
        DarkThemeText = _loc["Settings.DarkTheme"];
        LanguageLabel = _loc["Settings.Language"];
        CloseButtonText = _loc["Settings.Close"];
        SaveButtonText = _loc["Settings.Save"];
    }

    partial void OnUseDarkThemeChanged(bool value)
    {
        // The theme is applied and written to the live options at once but stored only by
        // SaveAsync. Setting UseDarkTheme in LoadFrom also runs this whenever the loaded theme is
        // light.
        ApplyTheme(value);
        _liveOptions.Theme = value ? "Dark" : "Light";
    }

    partial void OnSelectedLanguageChanged(LanguageOption? value)
    {
        if (value is null || _suppressLanguageEvent)
        {
            return;
        }

        // The culture switches at once, without waiting for a save.
        _loc.SetCulture(value.Code);
    }

    public static void ApplyTheme(bool dark)
    {
        // Does nothing when no Avalonia application is running.
        if (Avalonia.Application.Current is null)
        {
            return;
        }

        Avalonia.Application.Current.RequestedThemeVariant = dark ? ThemeVariant.Dark : ThemeVariant.Light;
    }

    public static void ApplyThemeFromOptions(FeeClientOptions options)
    {
        // Uses the same dark-unless-"Light" rule as LoadFrom, without needing a view model
        // instance.
        ApplyTheme(!string.Equals(options.Theme, "Light", StringComparison.OrdinalIgnoreCase));
    }
}
