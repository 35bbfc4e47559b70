/*
 * Immutable pairing of a language code and its picker label; ToString returns the label, so
 * controls without a template display it.
 */
namespace CarParking.FeeClient.Localization;

public sealed class LanguageOption
{
    public LanguageOption(string code, string displayName)
    {
        Code = code;
        DisplayName = displayName;
    }

    public string Code { get; }
    public string DisplayName { get; }

    public override string ToString() => DisplayName;
}
