/*
 * Points the vendor SDK imports of CarParking.Service (zs/VzLPRSDK, qy/QySDK, hx/ice_ipcsdk,
 * xlt/HvDevice, ...) at the folders the options name. The import names are relative to the
 * program folder; when a vendor's NativePath, Device.NativeRoot, Camera.NativeSdkRoot or the
 * runtimes/{rid}/native folder holds the library, a resolver on the service assembly loads it from
 * there, and otherwise the runtime's own probing decides. On Windows the same folders are also put
 * at the front of PATH, so libraries the SDK loads in turn are found beside it. Nothing is done
 * when Camera.TryNativeSdk is off. EnsureDllSearchPath runs at start-up and before each camera
 * connect, so it is cheap after the first call.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using CarParking.FeeClient.Configuration;
using CarParking.Service.Device.SDK;

namespace CarParking.FeeClient.Device;

public static class NativeSdkPathHelper
{
    private static readonly object Gate = new();
    private static FeeClientOptions? _options;
    private static bool _resolverSet;
    private static readonly HashSet<string> PathDirs = new(StringComparer.OrdinalIgnoreCase);

    public static void EnsureDllSearchPath(FeeClientOptions options)
    {
        if (options.Camera is { TryNativeSdk: false })
            return;

        lock (Gate)
        {
            _options = options;
            if (!_resolverSet)
            {
                _resolverSet = true;
                try
                {
                    NativeLibrary.SetDllImportResolver(typeof(ZsSDK).Assembly, Resolve);
                }
                catch (InvalidOperationException)
                {
                    // 该程序集已有解析器，沿用运行时默认查找
                }
            }

            if (OperatingSystem.IsWindows())
            {
                var dirs = SearchRoots(options)
                    .SelectMany(r => new[] { r }.Concat(VendorDirs.Select(v => Path.Combine(r, v))))
                    .Concat(VendorDirs.Select(v => VendorNativePath(options, v))
                        .Where(d => !string.IsNullOrWhiteSpace(d)).Select(Rooted));
                AddToPath(dirs);
            }
        }
    }

    /// <summary>当前运行时标识，如 win-x64、linux-x64、osx-arm64。</summary>
    public static string ResolveRid()
    {
        var os = OperatingSystem.IsWindows() ? "win" : OperatingSystem.IsMacOS() ? "osx" : "linux";
        return os + "-" + RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
    }

    /// <summary>各厂商 SDK 在导入名中的子目录。</summary>
    private static readonly string[] VendorDirs = { "zs", "zs_hw", "qy", "hx", "xlt", "hk" };

    private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
        var options = _options;
        if (options == null)
            return IntPtr.Zero;

        // "zs/VzLPRSDK" → 厂商目录 "zs"、文件名 "VzLPRSDK"
        var slash = libraryName.IndexOfAny(new[] { '/', '\\' });
        var vendor = slash > 0 ? libraryName[..slash] : "";
        var file = slash > 0 ? libraryName[(slash + 1)..] : libraryName;

        var candidates = new List<string>();
        var vendorPath = VendorNativePath(options, vendor);
        if (!string.IsNullOrWhiteSpace(vendorPath))
            candidates.Add(Path.Combine(Rooted(vendorPath), file));
        foreach (var root in SearchRoots(options))
            candidates.Add(Path.Combine(root, libraryName));

        foreach (var path in candidates)
        {
            foreach (var name in FileNames(path))
            {
                if (File.Exists(name) && NativeLibrary.TryLoad(name, out var handle))
                    return handle;
            }
        }

        return IntPtr.Zero;
    }

    private static string VendorNativePath(FeeClientOptions options, string vendor)
    {
        var sdk = options.Device?.Sdk;
        if (sdk == null)
            return "";
        return vendor.ToLowerInvariant() switch
        {
            "zs" or "zs_hw" => sdk.Zs.NativePath,
            "hx" => sdk.Hx.NativePath,
            "qy" => sdk.Qy.NativePath,
            "xlt" => sdk.Xlt.NativePath,
            _ => ""
        };
    }

    /// <summary>配置的根目录（存在的才算），以及 runtimes/{rid}/native。</summary>
    private static IEnumerable<string> SearchRoots(FeeClientOptions options)
    {
        foreach (var dir in new[] { options.Device?.NativeRoot, options.Camera?.NativeSdkRoot })
        {
            if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(Rooted(dir)))
                yield return Rooted(dir);
        }

        var runtimeDir = Path.Combine(AppContext.BaseDirectory, "runtimes", ResolveRid(), "native");
        if (Directory.Exists(runtimeDir))
            yield return runtimeDir;
    }

    private static IEnumerable<string> FileNames(string path)
    {
        yield return path;
        if (OperatingSystem.IsWindows())
        {
            yield return path + ".dll";
            yield break;
        }

        var dir = Path.GetDirectoryName(path) ?? "";
        var name = Path.GetFileName(path);
        var ext = OperatingSystem.IsMacOS() ? ".dylib" : ".so";
        yield return path + ext;
        yield return Path.Combine(dir, "lib" + name + ext);
    }

    private static string Rooted(string dir)
        => Path.IsPathRooted(dir) ? dir : Path.Combine(AppContext.BaseDirectory, dir);

    private static void AddToPath(IEnumerable<string> dirs)
    {
        var added = dirs.Where(Directory.Exists).Where(PathDirs.Add).ToList();
        if (added.Count == 0)
            return;
        var current = Environment.GetEnvironmentVariable("PATH") ?? "";
        Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator, added) + Path.PathSeparator + current);
    }
}
