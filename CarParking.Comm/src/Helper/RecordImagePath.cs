/*
 * Turns stored capture-image references into browser URLs: bare file names, /car/ URLs, file:
 * URLs, physical paths and http links. It also finds or copies the matching files among the known
 * image folders. Configure registers the local car folder, extra folders and a path-base reader,
 * and GetCarRoots puts AppSetting.PicFullPath ahead of those for lookups. ToDisplayUrl is the main
 * entry point: it filters placeholders with HasImage, copies files into the PicFullPath store
 * through ImportToWebStore, and adds the app path base. ToPublicUrl works on strings only, while
 * TryResolvePhysical maps a URL back to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CarParking.Comm.Helper
{
    /// <summary>
    /// 抓拍图在 Web（/car/）与其他落盘目录（如 wwwroot/car）之间的路径解析与镜像。
    /// </summary>
    public static class RecordImagePath
    {
        /// <summary>默认占位图（Web 绝对 URL 路径，对应 wwwroot 下 /member/img/none.png）</summary>
        public const string Placeholder = "/member/img/none.png";

        /// <summary>
        /// HasImage compares against these whole values, ignoring case.
        /// </summary>
        private static readonly string[] PlaceholderAliases = new[]
        {
            "/member/img/none.png",
            "/None.jpg",
            "None.jpg",
            "/none.jpg",
            "/member/img/none.png",
            "none.png",
        };

        /// <summary>
        /// Configure clears and refills this list, and GetCarRoots reads it, both under
        /// ConfigureLock so a reader never sees a half-built list.
        /// </summary>
        private static readonly List<string> ExtraCarDirs = new();
        private static readonly object ConfigureLock = new();
        /// <summary>读取当前应用基址，用于前缀到绝对路径 URL（如 /parkadmin）</summary>
        private static Func<string?>? PathBaseAccessor;

        /// <summary>
        /// 配置图片目录（本站 car 目录与额外目录）及应用基址的读取方式。
        /// </summary>
        public static void Configure(string webRootCar, IEnumerable<string>? extraCarDirs, Func<string?>? pathBaseAccessor)
        {
            lock (ConfigureLock)
            {
                // Clearing first makes each Configure call replace the earlier folders rather than
                // add to them. webRootCar is added before the extra folders, so it is searched
                // first among them, but PicFullPath still comes ahead of all in GetCarRoots.
                ExtraCarDirs.Clear();
                AddCarDir(webRootCar);
                if (extraCarDirs != null)
                {
                    foreach (var d in extraCarDirs)
                        AddCarDir(d);
                }
                PathBaseAccessor = pathBaseAccessor;
            }
        }

        /// <summary>是否为「有效图片」：空串、仅占位图视为无图</summary>
        public static bool HasImage(string? stored)
        {
            // Returns false for blank values, for exact placeholder names, and for any path ending
            // in a none image name: "/img/x/none.png" gives false.
            if (string.IsNullOrWhiteSpace(stored))
                return false;
            var t = stored.Trim();
            foreach (var ph in PlaceholderAliases)
            {
                if (t.Equals(ph, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            if (t.EndsWith("/none.png", StringComparison.OrdinalIgnoreCase)
                || t.EndsWith("/None.jpg", StringComparison.OrdinalIgnoreCase)
                || t.EndsWith("/Tempalte/none.png", StringComparison.OrdinalIgnoreCase)
                || t.EndsWith("/Template/none.png", StringComparison.OrdinalIgnoreCase))
                return false;
            return true;
        }

        /// <summary>
        /// 给前端用的 URL（自动把纯文件名转成 /car/文件名）
        /// </summary>
        public static string ToDisplayUrl(string? stored, string? placeholder = null)
        {
            // Placeholders also get the path base, so they resolve under a sub-path deployment.
            placeholder ??= Placeholder;
            if (!HasImage(stored))
                return WithPathBase(placeholder);
            // http and https links are returned trimmed and never get the path base.
            if (IsHttpUrl(stored!))
                return stored!.Trim();
            // 尽量把图片导入本站 /car/ 目录，失败时回退为公开 URL
            var imported = ImportToWebStore(stored!);
            // ImportToWebStore returns "" for blank input or when the target escapes PicFullPath,
            // and then the plain string mapping is used. Example: with PicPath "/car/",
            // "D:\pics\a.jpg" is copied in as "/car/pics/a.jpg" and shown as
            // "/parkadmin/car/pics/a.jpg".
            if (string.IsNullOrWhiteSpace(imported))
                imported = ToPublicUrl(stored!, placeholder);
            return WithPathBase(imported);
        }

        /// <summary>
        /// 写入/拍照后：统一为站点下的 /car/文件名
        /// </summary>
        public static string ToPublicUrl(string? stored, string? placeholder = null)
        {
            placeholder ??= Placeholder;
            // ImportToWebStore and TryResolvePhysical pass "" as the placeholder, so for them
            // blank input maps to "".
            if (string.IsNullOrWhiteSpace(stored))
                return placeholder;
            var p = stored.Trim();
            if (IsHttpUrl(p))
                return p;

            // file: URL 尽量转本地路径
            if (p.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // If the URI does not parse, the original text continues through the rules
                    // below.
                    p = new Uri(p).LocalPath;
                }
                catch
                {
                    // ignore
                }
            }

            // 统一反斜杠，避免 Windows 物理路径无法被 StartsWith('/') 正确解析
            p = p.Replace('\\', '/');
            // This is a loop because one pass turns "///" into "//". "\\srv\share\x.jpg" ends as
            // "/srv/share/x.jpg" and is returned by the site-path rule below.
            while (p.Contains("//", StringComparison.Ordinal) && !IsHttpUrl(p))
            {
                p = p.Replace("//", "/", StringComparison.Ordinal);
            }

            // 从路径中提取 /car/ 之后部分（物理路径常含 wwwroot/car/xxx.jpg）
            var idxWwwCar = IndexOfIgnoreCase(p, "/wwwroot/car/");
            // Cutting after "/wwwroot" keeps subfolders: "C:/site/wwwroot/car/cam1/a.jpg" becomes
            // "/car/cam1/a.jpg".
            if (idxWwwCar >= 0)
            {
                var rel = p.Substring(idxWwwCar + "/wwwroot".Length);
                return EnsureLeadingSlash(rel);
            }
            // The first "/car/" anywhere in the path wins, and everything from it onward becomes
            // the URL.
            var idxCar = IndexOfIgnoreCase(p, "/car/");
            if (idxCar >= 0)
            {
                var rel = p.Substring(idxCar);
                return EnsureLeadingSlash(rel);
            }

            if (p.StartsWith("car/", StringComparison.OrdinalIgnoreCase))
                return "/" + p;

            // A rooted site path outside /car/, such as a placeholder, passes through unchanged.
            if (p.StartsWith('/') && !LooksLikeWindowsDrive(p))
                return p; // 已是站点内路径，如 /member/img/none.png

            // 纯文件名（Win 上 'My.jpg' 为相对路径，不能用 IsPathRooted）
            if (p.IndexOf('/') < 0)
            {
                // A bare name goes under the PicPath prefix: "a.jpg" becomes "/car/a.jpg" with the
                // default prefix.
                return CombineCarUrl(p);
            }

            // Windows 盘符路径
            if (LooksLikeWindowsDrive(p))
            {
                // Drive paths outside any car folder keep their folders under the PicPath prefix,
                // so two folders' "a.jpg" stay apart: "D:/pics/x/a.jpg" becomes "/car/pics/x/a.jpg"
                // with the default prefix.
                return CombineCarUrl(p.Substring(2).TrimStart('/'));
            }

            // Other relative paths, such as "img/a.jpg", only gain a leading slash.
            return EnsureLeadingSlash(p);
        }

        /// <summary>仅文件名 → 公开 URL（走 PicPath）</summary>
        public static string ToPublicUrlFromFileName(string? file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return Placeholder;
            // GetFileName drops any folders, so only the name reaches the URL.
            return CombineCarUrl(Path.GetFileName(file.Trim()));
        }

        /// <summary>
        /// 若图片在其他 car 目录而本站 /car/ 下缺失，则拷到 <c>PicFullPath()</c> 并返回 /car 公开地址。
        /// </summary>
        public static string ImportToWebStore(string? imagePath)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
                return "";
            var s = imagePath.Trim();
            if (IsHttpUrl(s))
                return s;
            var pub = ToPublicUrl(s, "");
            if (string.IsNullOrEmpty(pub))
                return "";
            // Site paths outside /car/ are returned without any copying.
            if (pub.StartsWith('/') && !pub.StartsWith("/car/", StringComparison.OrdinalIgnoreCase) && !LooksLikeWindowsDrive(pub))
                return pub;

            // 尽量从原始路径或已规范化路径在已知 car 目录中定位
            var src = TryResolvePhysical(s) ?? TryResolvePhysical(pub);
            string relative = pub;
            // A /car/ URL keeps its subfolders in the target; for any other shape only the file
            // name is kept.
            if (relative.StartsWith("/car/", StringComparison.OrdinalIgnoreCase))
                relative = relative.Substring(5);
            else
                relative = Path.GetFileName(pub.Replace('/', Path.DirectorySeparatorChar));

            relative = relative.TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
            // For example, pub "/car/" leaves relative empty and is returned as is, with nothing
            // copied.
            if (string.IsNullOrWhiteSpace(relative))
            {
                if (!pub.StartsWith('/'))
                    return "/" + pub;
                return pub;
            }

            try
            {
                // A null target, meaning relative escapes PicFullPath through "..", gives "". An
                // exception from PicFullPath or from the copy is caught, and the /car/ URL is
                // still returned.
                var target = SafeCombineUnderRoot(AppSetting.PicFullPath(), relative);
                if (string.IsNullOrEmpty(target))
                    return "";
                var dir = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                // The copy runs only when a source exists and differs from the target, and it
                // overwrites an older copy. With no source, the URL is still returned even though
                // no file is written.
                if (!string.IsNullOrEmpty(src) && File.Exists(src) && !PathsEqual(src, target))
                    File.Copy(src, target, overwrite: true);
            }
            catch
            {
                // 忽略复制失败，仍返回 /car url
            }

            // The returned URL always starts with "/car/", whatever PicPath holds.
            return "/car/" + relative.Replace('\\', '/');
        }

        /// <summary>将 "/car/xxx.jpg" 等公开地址映射到配置目录中的物理文件</summary>
        public static string? MapPublicUrlToLocal(string? publicUrl)
        {
            if (string.IsNullOrWhiteSpace(publicUrl))
                return null;
            return TryResolvePhysical(publicUrl);
        }

        /// <summary>在本站及额外 car 目录中查找文件的绝对路径</summary>
        public static string? TryResolvePhysical(string? stored)
        {
            if (string.IsNullOrWhiteSpace(stored))
                return null;
            var s = stored.Trim();
            if (IsHttpUrl(s))
                return null;

            // 1) 已是本机全路径（数据库里存的物理路径）
            try
            {
                // An existing path that has a drive, UNC prefix or separator is returned directly
                // as a full path; exceptions from the file checks are ignored.
                if (LooksLikeFileSystemPath(s) && File.Exists(s))
                    return Path.GetFullPath(s);
            }
            catch
            {
                // ignore
            }

            // Only a /car/ result yields a relative part. Any ".." in it returns null before any
            // folder is searched.
            var kept = ToPublicUrl(s, "");
            string? relative = null;
            if (!string.IsNullOrEmpty(kept) && kept.StartsWith("/car/", StringComparison.OrdinalIgnoreCase))
            {
                relative = kept.Substring(5).TrimStart('/', '\\');
                if (relative.Contains("..", StringComparison.Ordinal))
                    return null;
            }

            // The file name comes from the relative part when there is one, and otherwise from the
            // raw value.
            var fileName = Path.GetFileName((relative ?? s).Replace('/', Path.DirectorySeparatorChar));
            // 2) /car/xxx 或无路径的文件名
            foreach (var root in GetCarRoots())
            {
                // Each root in GetCarRoots order is checked for the exact relative path, then for
                // the name in the root and its immediate subfolders; the first hit wins.
                if (!string.IsNullOrEmpty(relative))
                {
                    var combined = SafeCombineUnderRoot(root, relative);
                    if (!string.IsNullOrEmpty(combined) && File.Exists(combined))
                        return combined;
                }
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    var byName = FindByFileName(root, fileName);
                    if (!string.IsNullOrEmpty(byName))
                        return byName;
                }
            }

            return null;
        }

        private static void AddCarDir(string? dir)
        {
            if (string.IsNullOrWhiteSpace(dir))
                return;
            try
            {
                // Folders are stored as full paths. A folder that does not exist yet is skipped,
                // so it needs another Configure call once it is created.
                var full = Path.GetFullPath(dir.Trim());
                if (!Directory.Exists(full))
                    return;
                // Duplicates are detected ignoring case.
                if (ExtraCarDirs.Any(d => string.Equals(d, full, StringComparison.OrdinalIgnoreCase)))
                    return;
                ExtraCarDirs.Add(full);
            }
            catch
            {
                // ignore bad path
            }
        }

        private static IEnumerable<string> GetCarRoots()
        {
            // Roots are rebuilt and checked for existence on every call. Duplicates are removed by
            // full path after trailing separators are trimmed, so "C:/car/" and "C:/car" count
            // once.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var list = new List<string>();
            void AddRoot(string p)
            {
                if (string.IsNullOrWhiteSpace(p))
                    return;
                try
                {
                    var full = Path.GetFullPath(p.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    if (Directory.Exists(full) && seen.Add(full))
                        list.Add(full);
                }
                catch
                {
                    // ignore
                }
            }

            try
            {
                // An exception from PicFullPath only leaves it out, so lookups still use the
                // configured folders.
                AddRoot(AppSetting.PicFullPath());
            }
            catch
            {
                // PicPath 未初始化时跳过
            }

            lock (ConfigureLock)
            {
                foreach (var d in ExtraCarDirs)
                    AddRoot(d);
            }

            return list;
        }

        private static string? FindByFileName(string root, string fileName)
        {
            try
            {
                // The name search covers the root and one level of subfolders; "root/a/b/x.jpg" is
                // not found by name.
                var direct = Path.Combine(root, fileName);
                if (File.Exists(direct))
                    return Path.GetFullPath(direct);
                if (!Directory.Exists(root))
                    return null;
                foreach (var d in Directory.EnumerateDirectories(root))
                {
                    var sub = Path.Combine(d, fileName);
                    if (File.Exists(sub))
                        return Path.GetFullPath(sub);
                }
            }
            catch
            {
                // ignore
            }
            return null;
        }

        private static string? SafeCombineUnderRoot(string root, string relative)
        {
            try
            {
                // The root is given a trailing separator before the prefix test, so root "C:/car"
                // does not accept "C:/carx/a.jpg". A combined path equal to the root itself is
                // also accepted.
                var fullRoot = Path.GetFullPath(root)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    + Path.DirectorySeparatorChar;
                var combined = Path.GetFullPath(
                    Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
                if (!combined.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(combined.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                        fullRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    return null;
                return combined;
            }
            catch
            {
                return null;
            }
        }

        private static string CombineCarUrl(string fileName)
        {
            // A null PicPath becomes "/car/". Backslashes are flipped, and leading and trailing
            // slashes are added, so "car" becomes "/car/".
            var prefix = (AppSetting.PicPath ?? "/car/").Replace('\\', '/');
            if (!prefix.StartsWith('/'))
                prefix = "/" + prefix;
            if (!prefix.EndsWith('/'))
                prefix += "/";
            return prefix + fileName;
        }

        /// <summary>站点部署在子路径（如 /parkadmin）时，绝对路径图片 URL 须带上应用 PathBase。</summary>
        private static string WithPathBase(string url)
        {
            if (string.IsNullOrEmpty(url) || IsHttpUrl(url))
                return url;

            string? pb = null;
            try
            {
                // An exception from the accessor, or no accessor, means no prefix is added.
                pb = PathBaseAccessor?.Invoke();
            }
            catch { }

            if (string.IsNullOrWhiteSpace(pb) || pb == "/")
                return url;

            pb = pb.TrimEnd('/');
            if (!pb.StartsWith('/'))
                pb = "/" + pb;

            if (!url.StartsWith('/'))
                url = "/" + url;

            // A prefix is never added twice: with base "/parkadmin", "/parkadmin/car/a.jpg" stays
            // as it is and "/car/a.jpg" becomes "/parkadmin/car/a.jpg".
            if (url.Equals(pb, StringComparison.OrdinalIgnoreCase)
                || url.StartsWith(pb + "/", StringComparison.OrdinalIgnoreCase))
                return url;

            return pb + url;
        }

        private static bool IsHttpUrl(string p) =>
            p.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || p.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Matches a letter followed by a colon, as in "C:" or "d:/x".
        /// </summary>
        private static bool LooksLikeWindowsDrive(string p) =>
            p.Length >= 2 && char.IsLetter(p[0]) && p[1] == ':';

        private static bool LooksLikeFileSystemPath(string p)
        {
            if (LooksLikeWindowsDrive(p))
                return true;
            if (p.StartsWith(@"\\", StringComparison.Ordinal) || p.StartsWith("//", StringComparison.Ordinal))
                return true;
            // Any separator counts, so "car/a.jpg" passes, and File.Exists then resolves it
            // against the working directory.
            return p.IndexOf(Path.DirectorySeparatorChar) >= 0
                   || p.IndexOf(Path.AltDirectorySeparatorChar) >= 0;
        }

        private static string EnsureLeadingSlash(string p) => p.StartsWith('/') ? p : "/" + p;

        private static int IndexOfIgnoreCase(string s, string value) =>
            s.IndexOf(value, StringComparison.OrdinalIgnoreCase);

        private static bool PathsEqual(string a, string b)
        {
            try
            {
                // Compares full paths, ignoring case and trailing separators. If either path fails
                // to resolve, the result is false and the copy is attempted.
                return string.Equals(
                        Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                        Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                        StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
