/*
 * Declares the translation lookup, which returns strings by key through the indexer or Get, or
 * formats them with arguments. A culture switch is announced through CultureChanged and property
 * change notifications.
 */
using System.ComponentModel;

namespace CarParking.FeeClient.Localization;

public interface ILocalizationService : INotifyPropertyChanged
{
    string Culture { get; }
    IReadOnlyList<LanguageOption> Languages { get; }
    string this[string key] { get; }
    string Get(string key);
    string Format(string key, params object[] args);
    void SetCulture(string culture);
    event EventHandler? CultureChanged;
}
