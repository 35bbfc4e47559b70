/*
 * The booth client's product name for window titles: the brand and product texts of the current
 * language, joined the way the App.Title text joins them.
 */
using CarParking.FeeClient.Localization;

namespace CarParking.FeeClient;

public static class FeeClientBranding
{
    /// <summary>例如「停车服务平台 · 收费端」。</summary>
    public static string ApplicationTitle =>
        LocalizationService.Instance["App.Brand"] + " · " + LocalizationService.Instance["App.Product"];
}
