/*
 * The checks a login and the main window's start-up run on the server's answer before the booth
 * goes to work. ClientVersionGuard refuses a client older than the server's minimum version.
 * DeviceOwnershipGuard matches the server's view of who drives the lane cameras with this
 * client's mode: with DeviceOwnership "Avalonia" the booth owns them and must run in Local mode;
 * with any other owner (a lane box) the booth must not open the SDK as well. A booth that owns the
 * cameras posts their reports with Device:CallbackToken, so when the server needs a token one must
 * be set, and when the server sends its token's fingerprint (the first 16 hex digits of its
 * SHA-256) the local token must give the same one. Each refusal comes back as the localized text
 * that tells the operator what to change.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;

namespace CarParking.FeeClient.Services;

/// <summary>本机客户端版本。</summary>
public static class ClientVersionInfo
{
    /// <summary>程序集信息版本（去掉 + 之后的构建信息），如 "1.0.0"。</summary>
    public static string Current { get; } = ReadVersion();

    private static string ReadVersion()
    {
        var asm = typeof(ClientVersionInfo).Assembly;
        var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(info))
        {
            var plus = info.IndexOf('+');
            return plus >= 0 ? info[..plus] : info;
        }

        return asm.GetName().Version?.ToString(3) ?? "";
    }
}

/// <summary>客户端最低版本校验。</summary>
public static class ClientVersionGuard
{
    /// <summary>服务器未要求最低版本时直接通过。</summary>
    public static bool TryValidate(string? minVersion, string? current, out string error)
    {
        error = "";
        if (string.IsNullOrWhiteSpace(minVersion))
            return true;

        var loc = LocalizationService.Instance;
        if (!TryParse(minVersion, out var min))
        {
            error = loc.Format("Status.VersionMinInvalid", minVersion);
            return false;
        }

        if (!TryParse(current, out var mine))
        {
            error = loc.Format("Status.VersionClientInvalid", current ?? "", minVersion);
            return false;
        }

        if (mine < min)
        {
            error = loc.Format("Status.VersionTooLow", current!, minVersion);
            return false;
        }

        return true;
    }

    /// <summary>接受 "1"、"1.2"、"v1.2.3"、"1.2.3-beta" 等写法。</summary>
    private static bool TryParse(string? text, out Version version)
    {
        version = new Version();
        if (string.IsNullOrWhiteSpace(text))
            return false;
        var s = text.Trim().TrimStart('v', 'V');
        var cut = s.IndexOfAny(new[] { '-', '+', ' ' });
        if (cut >= 0)
            s = s[..cut];
        if (!s.Contains('.'))
            s += ".0";
        if (!Version.TryParse(s, out var parsed))
            return false;
        version = parsed;
        return true;
    }
}

/// <summary>设备归属与回调令牌校验。</summary>
public static class DeviceOwnershipGuard
{
    /// <summary>DeviceOwnership 为此值时由本收费端直连相机。</summary>
    public const string ClientOwned = "Avalonia";

    public static bool TryValidate(string? deviceOwnership, FeeClientOptions options, bool callbackTokenRequired,
        out string error, string? callbackTokenFingerprint = null)
    {
        error = "";
        var loc = LocalizationService.Instance;
        var isLocal = string.Equals(options.Device?.Mode, "Local", StringComparison.OrdinalIgnoreCase)
                      || string.Equals(options.Camera?.ControlMode, "Local", StringComparison.OrdinalIgnoreCase);
        var ownership = (deviceOwnership ?? "").Trim();

        if (string.Equals(ownership, ClientOwned, StringComparison.OrdinalIgnoreCase))
        {
            if (!isLocal)
            {
                error = loc["Status.OwnershipNeedLocal"];
                return false;
            }
        }
        else if (ownership.Length > 0 && isLocal)
        {
            error = loc.Format("Status.OwnershipConflictLocal", ownership);
            return false;
        }

        // 只有本机直连相机时才会向服务器发送回调
        if (!isLocal)
            return true;

        var token = options.Device?.CallbackToken ?? "";
        if (callbackTokenRequired && string.IsNullOrWhiteSpace(token))
        {
            error = loc["Status.OwnershipNeedCallbackToken"];
            return false;
        }

        if (!string.IsNullOrWhiteSpace(callbackTokenFingerprint)
            && !string.Equals(Fingerprint(token), callbackTokenFingerprint.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            error = loc["Status.OwnershipTokenMismatch"];
            return false;
        }

        return true;
    }

    /// <summary>令牌指纹：UTF-8 字节的 SHA-256 小写十六进制的前 16 位。</summary>
    public static string Fingerprint(string token) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant()[..16];
}
