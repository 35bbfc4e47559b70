/*
 * Loads snapshot images from either a local file or an HTTP(S) URL, turning relative snapshot
 * paths into absolute URLs under the API base. ResolveUrl picks the source, and LoadAsync reads it
 * and decodes it into an Avalonia Bitmap, downscaled if a width is given. LoadInto runs the load
 * on the thread pool and then hands the result to a callback on the UI thread. Any failure gives
 * null instead of an exception.
 */
using Avalonia.Media.Imaging;

namespace CarParking.FeeClient.Services;

/// <summary>加载远程或本地图片（抓拍路径转 API 绝对地址）。</summary>
public static class RemoteImageLoader
{
    public static string? ResolveUrl(string? pathOrUrl, string? apiBaseUrl)
    {
        if (string.IsNullOrWhiteSpace(pathOrUrl)) return null;
        var p = pathOrUrl.Trim();
        if (p.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            p.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return p;
        // A path that exists locally is used as it is, before any joining with the API base is
        // tried.
        if (File.Exists(p)) return p;
        if (string.IsNullOrWhiteSpace(apiBaseUrl)) return p;
        // Backslashes become slashes and the join uses exactly one slash: a base ending in "/"
        // plus "\snap\a.jpg" gives the base followed by "snap/a.jpg".
        return apiBaseUrl.TrimEnd('/') + "/" + p.TrimStart('/', '\\').Replace('\\', '/');
    }

    /// <param name="decodeWidth">&gt;0 时按宽度降采样解码，降低抓拍图内存占用。</param>
    public static async Task<Bitmap?> LoadAsync(string? pathOrUrl, string? apiBaseUrl,
        CancellationToken ct = default, int decodeWidth = 0)
    {
        var url = ResolveUrl(pathOrUrl, apiBaseUrl);
        if (string.IsNullOrWhiteSpace(url)) return null;

        try
        {
            if (File.Exists(url))
            {
                await using var fs = File.OpenRead(url);
                return Decode(fs, decodeWidth);
            }

            // A relative path left unchanged because no base URL was given is never fetched.
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return null;

            // Each call creates its own client with an 8-second timeout; the token can cancel
            // sooner.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            using var resp = await http.GetAsync(url, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;

            await using var stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            using var ms = new MemoryStream();
            // The body is read into memory in full, so an empty response can be rejected before
            // decoding.
            await stream.CopyToAsync(ms, ct).ConfigureAwait(false);
            ms.Position = 0;
            if (ms.Length == 0) return null;
            return Decode(ms, decodeWidth);
        }
        catch
        {
            return null;
        }
    }

    private static Bitmap Decode(Stream stream, int decodeWidth)
    {
        if (decodeWidth <= 0)
            return new Bitmap(stream);
        return Bitmap.DecodeToWidth(stream, decodeWidth, Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality);
    }

    /// <summary>UI 线程赋值，避免阻塞。</summary>
    public static void LoadInto(string? pathOrUrl, string? apiBaseUrl, Action<Bitmap?> assign,
        CancellationToken ct = default, int decodeWidth = 0)
    {
        _ = Task.Run(async () =>
        {
            Bitmap? bmp = null;
            try
            {
                bmp = await LoadAsync(pathOrUrl, apiBaseUrl, ct, decodeWidth).ConfigureAwait(false);
            }
            catch
            {
                bmp = null;
            }

            // The callback runs on the UI thread even when loading failed, and then receives null;
            // if ct is already cancelled before the task starts, the callback is never called.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => assign(bmp));
        }, ct);
    }
}
