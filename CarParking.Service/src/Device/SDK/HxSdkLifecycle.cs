/*
 * Finds, repairs and loads the native camera library, and counts references to its global init and
 * shutdown. EnsureNativeLayout checks the hx folder under the app base for the DLL and every
 * companion file. If any file is missing, it copies a whole folder from one of the candidate
 * locations into hx. PrepareNativeLoad then rejects missing companions or a bitness mismatch read
 * from the DLL's PE header, and preloads the DLL by full path. AddRef runs that preparation and
 * ICE_IPCSDK_Init only for the first reference, and Release runs ICE_IPCSDK_Fini only for the
 * last; _lastFailure holds the latest diagnostic text.
 */
using CarParking.Comm;
using CarParking.Comm.Logs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// First-class native loader: one reference count for HxSDK.ICE_IPCSDK_Init/Fini.
    /// </summary>
    public static class HxSdkLifecycle
    {
        public const string DllFileName = "ice_ipcsdk.dll";
        /// <summary>
        /// Relative import name; in this class it appears only in the absence message, while the
        /// real file checks use GetDllImportPath.
        /// </summary>
        public const string DllImportRelative = "hx/ice_ipcsdk";

        // Key SDK runtime companions (not exhaustive; catches partial copy)
        public static readonly string[] RequiredCompanionFiles = new[]
        {
            "ice_ipcsdk.dll",
            "draw.dll",
            "ice_decode.dll",
            "hi_h264dec_w64.dll",
            "wpcap.dll",
            "Packet.dll",
            "zlibwapi.dll",
            "avutil-52.dll",
            "swscale-2.dll"
        };

        /// <summary>
        /// Guards _refCount, so Init and Fini run only when the count passes through zero.
        /// </summary>
        private static readonly object LockObj = new object();
        /// <summary>
        /// Serializes the folder mirroring in EnsureNativeLayout; AddRef takes it while already
        /// holding LockObj, always in that order.
        /// </summary>
        private static readonly object EnsureLock = new object();
        private static int _refCount;
        /// <summary>
        /// Set after the first AddDllDirectory attempt, so the hx folder is added once per process
        /// whether or not that call succeeded.
        /// </summary>
        private static bool _dllDirPrepared;
        /// <summary>
        /// Latest diagnostic. PrepareNativeLoad clears it on entry and sets it on each failure;
        /// AddRef sets it on exceptions and clears it after a successful Init.
        /// </summary>
        private static string _lastFailure;

        /// <summary>
        /// SetDllDirectory changes the process-wide search path for dependent DLLs, so
        /// PrepareNativeLoad sets it only around the load.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr AddDllDirectory(string newDirectory);

        private static readonly ILogServices Log = new LogServices();

        public static string LastFailure => _lastFailure;

        public static bool IsNativePresent()
        {
            try
            {
                // This check may first copy files into the hx folder as a side effect.
                EnsureNativeLayout();
                var dll = GetDllImportPath();
                return File.Exists(dll) && GetMissingCompanions().Count == 0;
            }
            catch
            {
                // Any exception from mirroring or from the file checks counts as not present
                // instead of propagating.
                return false;
            }
        }

        public static string GetDllImportPath()
        {
            // Always the hx subfolder of the application base directory; every readiness check is
            // made against this one path.
            return Path.Combine(AppContext.BaseDirectory, "hx", DllFileName);
        }

        public static string GetHxDirectory()
        {
            return Path.Combine(AppContext.BaseDirectory, "hx");
        }

        public static string DescribeAbsence()
        {
            var dllPath = GetDllImportPath();
            var hxDir = GetHxDirectory();
            var bitness = Environment.Is64BitProcess ? "x64" : "x86";
            var missing = GetMissingCompanions();
            var peMachine = TryReadPeMachine(dllPath);
            // There are three outcomes. A DLL at the expected path gives a pipe-joined diagnostic,
            // a copy elsewhere lists where it was found, and nothing found gives the install hint.
            if (File.Exists(dllPath))
            {
                var parts = new List<string> { $"Found {dllPath}", $"process={bitness}" };
                if (peMachine != null) parts.Add($"dllPE={peMachine}");
                if (missing.Count > 0)
                    parts.Add($"missingDeps=[{string.Join(", ", missing)}]");
                else
                    parts.Add("deps=OK");
                // A recorded error is shown in place of the copy hint.
                if (!string.IsNullOrWhiteSpace(_lastFailure))
                    parts.Add($"lastError={_lastFailure}");
                else if (missing.Count > 0)
                    parts.Add("Copy full Win64 overseas hx\\ package (not only ice_ipcsdk.dll)");
                // Only x64 and x86 headers are compared, so ARM64, other machine codes or an
                // unreadable header never flag a mismatch. Example: a 32-bit process with
                // dllPE=x64 adds BITNESS_MISMATCH.
                if (peMachine != null && ((peMachine == "x64" && !Environment.Is64BitProcess) || (peMachine == "x86" && Environment.Is64BitProcess)))
                    parts.Add("BITNESS_MISMATCH");
                return string.Join(" | ", parts);
            }

            // Only existing files are kept. Distinct removes the duplicate seen in a 64-bit
            // process, where the rid path and the fixed win-x64 path are the same.
            var probedPaths = EnumerateCandidateDllPaths()
                .Where(File.Exists)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (probedPaths.Count > 0)
            {
                return $"Not at DllImport path. Expected={dllPath}; FoundCopy={string.Join(" ; ", probedPaths)}; Copy whole hx\\ folder (not only ice_ipcsdk.dll)";
            }
            return $"Missing {DllFileName} (DllImport={DllImportRelative}). Copy Win64 overseas HX package to: {hxDir} or runtimes\\win-x64\\native\\hx\\";
        }

        /// <summary>
        /// Ensures expected DLL path and mirrors companions if found elsewhere.
        /// </summary>
        public static bool EnsureNativeLayout()
        {
            var expectedDll = GetDllImportPath();
            var hxDir = GetHxDirectory();
            var missing = GetMissingCompanions();
            // Fast path without the lock when the layout is already complete.
            if (File.Exists(expectedDll) && missing.Count == 0)
                return true;

            lock (EnsureLock)
            {
                // Checked again under the lock because another thread may have finished mirroring
                // while this one waited.
                missing = GetMissingCompanions();
                if (File.Exists(expectedDll) && missing.Count == 0)
                    return true;

                try
                {
                    // Candidates are tried in EnumerateCandidateDllPaths order, and the first
                    // source that leaves the layout complete wins; later candidates are reached
                    // only after an incomplete copy.
                    foreach (var candidateDll in EnumerateCandidateDllPaths())
                    {
                        if (!File.Exists(candidateDll)) continue;
                        var srcDir = Path.GetDirectoryName(candidateDll);
                        // The expected path is itself the first candidate, and it is passed over
                        // only when nothing is missing.
                        if (string.Equals(Path.GetFullPath(candidateDll), Path.GetFullPath(expectedDll), StringComparison.OrdinalIgnoreCase)
                            && missing.Count == 0)
                            continue;
                        if (string.IsNullOrEmpty(srcDir) || !Directory.Exists(srcDir)) continue;
                        if (!File.Exists(Path.Combine(srcDir, DllFileName))) continue;

                        Directory.CreateDirectory(hxDir);
                        var copied = 0;
                        // Every file in the source folder is mirrored, not only the listed
                        // companions, and existing copies are overwritten; a file that cannot be
                        // copied is skipped and not counted, so the rest still arrive.
                        foreach (var file in Directory.EnumerateFiles(srcDir))
                        {
                            var name = Path.GetFileName(file);
                            if (name.Equals("README.txt", StringComparison.OrdinalIgnoreCase))
                                continue;
                            try
                            {
                                File.Copy(file, Path.Combine(hxDir, name), overwrite: true);
                                copied++;
                            }
                            catch
                            {
                                // skip locked/duplicate
                            }
                        }

                        // Completeness is checked again after each source, so a later folder can
                        // complete a partial copy from an earlier one.
                        missing = GetMissingCompanions();
                        if (File.Exists(expectedDll) && missing.Count == 0)
                        {
                            Log.LogInfo("华夏SDK", $"已从 {srcDir} 镜像到 {hxDir}（{copied} files）");
                            return true;
                        }

                        // A partial mirror is logged, and the loop goes on to the next candidate.
                        if (File.Exists(expectedDll) && copied > 0)
                        {
                            Log.LogInfo("华夏SDK", $"已从 {srcDir} 部分镜像到 {hxDir}，仍缺: {string.Join(", ", missing)}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here ends the search, but the final check below still decides
                    // the result.
                    Log.LogError("华夏SDK镜像失败", ex.Message);
                }

                // The result reflects what is on disk after all attempts, not whether any copy
                // took place.
                return File.Exists(expectedDll) && GetMissingCompanions().Count == 0;
            }
        }

        private static List<string> GetMissingCompanions()
        {
            var hxDir = GetHxDirectory();
            var missing = new List<string>();
            // Looks only inside the hx folder; an empty list means every listed file, including
            // the main DLL, is present.
            foreach (var name in RequiredCompanionFiles)
            {
                if (!File.Exists(Path.Combine(hxDir, name)))
                    missing.Add(name);
            }
            return missing;
        }

        private static IEnumerable<string> EnumerateCandidateDllPaths()
        {
            // The sequence is lazy, so callers that stop early skip the environment-variable scan.
            // rid follows process bitness, so in a 64-bit process the second and third paths are
            // identical, as are the fourth and fifth.
            var baseDir = AppContext.BaseDirectory;
            var rid = Environment.Is64BitProcess ? "win-x64" : "win-x86";
            yield return Path.Combine(baseDir, "hx", DllFileName);
            yield return Path.Combine(baseDir, "runtimes", rid, "native", "hx", DllFileName);
            yield return Path.Combine(baseDir, "runtimes", "win-x64", "native", "hx", DllFileName);
            yield return Path.Combine(baseDir, "NativeLibs", rid, "native", "hx", DllFileName);
            yield return Path.Combine(baseDir, "NativeLibs", "win-x64", "native", "hx", DllFileName);
            yield return Path.Combine(baseDir, "camera-sdk", "hx", DllFileName);
            // An optional root from FEECLIENT_SDK_ROOT adds three fixed layouts, then a recursive
            // search of up to four folder levels below it.
            var envRoot = Environment.GetEnvironmentVariable("FEECLIENT_SDK_ROOT");
            if (!string.IsNullOrWhiteSpace(envRoot))
            {
                yield return Path.Combine(envRoot, "hx", DllFileName);
                yield return Path.Combine(envRoot, "win-x64", "native", "hx", DllFileName);
                yield return Path.Combine(envRoot, "runtimes", "win-x64", "native", "hx", DllFileName);
                foreach (var nested in SafeFindDll(envRoot, 4))
                    yield return nested;
            }
        }

        private static IEnumerable<string> SafeFindDll(string root, int maxDepth)
        {
            // Depth-first search for the DLL name. Depth 4 from the root covers the root and four
            // levels of subfolders, because a call at depth 0 returns its own files and stops
            // descending.
            if (!Directory.Exists(root)) yield break;
            if (maxDepth < 0) yield break;

            string[] files = null;
            // An access error on one folder ends only that branch of the search.
            try { files = Directory.GetFiles(root, DllFileName, SearchOption.TopDirectoryOnly); } catch { yield break; }
            foreach (var f in files) yield return f;
            if (maxDepth == 0) yield break;

            IEnumerable<string> dirs = null;
            try { dirs = Directory.GetDirectories(root); } catch { yield break; }
            foreach (var d in dirs)
                foreach (var nested in SafeFindDll(d, maxDepth - 1))
                    yield return nested;
        }

        /// <summary>
        /// SetDllDirectory to the hx folder and LoadLibrary the exact path (not bare DLL name).
        /// </summary>
        public static bool PrepareNativeLoad(out string error)
        {
            // Clears any earlier failure, so _lastFailure describes only this attempt.
            error = "";
            _lastFailure = null;
            // Mirroring runs first; if it cannot produce a complete layout, the full absence
            // diagnostic becomes the error.
            if (!EnsureNativeLayout())
            {
                error = DescribeAbsence();
                _lastFailure = error;
                return false;
            }

            var hxDir = GetHxDirectory();
            var dllPath = GetDllImportPath();
            var missing = GetMissingCompanions();
            if (missing.Count > 0)
            {
                error = $"Found {dllPath} but missingDeps=[{string.Join(", ", missing)}] under {hxDir}. Copy full Win64 overseas hx\\ package.";
                _lastFailure = error;
                return false;
            }

            var peMachine = TryReadPeMachine(dllPath);
            var bitness = Environment.Is64BitProcess ? "x64" : "x86";
            // An unreadable header gives null, which skips this check and leaves the decision to
            // the load below.
            if (peMachine != null &&
                ((peMachine == "x64" && !Environment.Is64BitProcess) ||
                 (peMachine == "x86" && Environment.Is64BitProcess)))
            {
                error = $"BITNESS_MISMATCH process={bitness} dllPE={peMachine} path={dllPath}";
                _lastFailure = error;
                return false;
            }

            try
            {
                if (!_dllDirPrepared)
                {
                    // A failure is ignored and the flag is still set, so the folder is added at
                    // most once per process.
                    try { AddDllDirectory(hxDir); } catch { /* may already be in search path */ }
                    _dllDirPrepared = true;
                }

                // Points dependent-DLL lookup at hx while the main DLL loads, so its companions
                // resolve from the same folder.
                SetDllDirectory(hxDir);
                try
                {
                    IntPtr loaded;
                    // Loads by full path rather than bare name, so a DLL of the same name
                    // elsewhere on the search path is not picked up.
                    if (!NativeLibrary.TryLoad(dllPath, out loaded) || loaded == IntPtr.Zero)
                    {
                        var win32 = Marshal.GetLastWin32Error();
                        error = $"LoadLibrary failed Win32={win32} path={dllPath} process={bitness} dllPE={peMachine ?? "?"} deps=OK. Need Win64 overseas ice_ipcsdk + companions in hx\\";
                        _lastFailure = error;
                        return false;
                    }
                }
                finally
                {
                    // Restores the default search order even when the load fails or throws.
                    SetDllDirectory(null);
                }

                return true;
            }
            catch (BadImageFormatException bex)
            {
                error = $"BadImageFormat process={bitness} dllPE={peMachine ?? "?"} path={dllPath}: {bex.Message}";
                _lastFailure = error;
                return false;
            }
            catch (Exception ex)
            {
                error = $"PrepareNativeLoad failed path={dllPath}: {ex.GetType().Name}: {ex.Message}";
                _lastFailure = error;
                return false;
            }
        }

        public static bool AddRef(string reason = null)
        {
            lock (LockObj)
            {
                try
                {
                    // Only the step up from zero prepares the native layout and calls
                    // ICE_IPCSDK_Init; later callers just raise the count. Example: two AddRef
                    // calls give one Init and a count of 2.
                    if (_refCount == 0)
                    {
                        if (!PrepareNativeLoad(out var prepareErr))
                        {
                            Log.LogError("华夏SDK", prepareErr);
                            // A failure returns before the increment, so a false result leaves the
                            // count unchanged and must not be paired with Release.
                            return false;
                        }

                        HxSDK.ICE_IPCSDK_Init();
                        Log.LogInfo("华夏SDK", $"ICE_IPCSDK_Init（首次，原因={reason ?? "-"}）");
                        _lastFailure = null;
                    }
                    else
                    {
                        Log.LogInfo("华夏SDK", $"AddRef 跳过 Init（count={_refCount}，原因={reason ?? "-"}）");
                    }
                    // Incremented only after Init returned without throwing.
                    _refCount++;
                    return true;
                }
                catch (DllNotFoundException dex)
                {
                    // Each exception message gets the load context appended, and the count stays
                    // as it was.
                    var msg = dex.Message + " | " + DescribeLoadContext();
                    _lastFailure = msg;
                    Log.LogError("华夏SDK不可用", msg);
                    return false;
                }
                catch (BadImageFormatException bex)
                {
                    var msg = "BadImageFormat: " + bex.Message + " | " + DescribeLoadContext();
                    _lastFailure = msg;
                    Log.LogError("华夏SDK位数不匹配", msg);
                    return false;
                }
                catch (Exception ex)
                {
                    var msg = $"Init failed: {ex.GetType().Name}: {ex.Message} | {DescribeLoadContext()}";
                    _lastFailure = msg;
                    Log.LogError("华夏SDK初始化失败", msg);
                    return false;
                }
            }
        }

        private static string DescribeLoadContext()
        {
            var dllPath = GetDllImportPath();
            var missing = GetMissingCompanions();
            var peMachine = TryReadPeMachine(dllPath);
            var bitness = Environment.Is64BitProcess ? "x64" : "x86";
            // One-line snapshot of the path, process bitness, DLL header machine and missing
            // companions, appended to init error messages.
            return $"path={dllPath} process={bitness} dllPE={peMachine ?? "?"} missingDeps=[{string.Join(", ", missing)}]";
        }

        public static void Release(string reason = null)
        {
            lock (LockObj)
            {
                // Extra Release calls at zero are ignored, so the count never goes below zero.
                if (_refCount <= 0) return;
                _refCount--;
                // Example: after two AddRef calls, the first Release leaves 1 and skips Fini, and
                // the second reaches 0 and calls ICE_IPCSDK_Fini.
                if (_refCount == 0)
                {
                    try
                    {
                        HxSDK.ICE_IPCSDK_Fini();
                        Log.LogInfo("华夏SDK", $"ICE_IPCSDK_Fini（最后释放，原因={reason ?? "-"}）");
                    }
                    catch (Exception ex)
                    {
                        // A failing Fini is only logged; the count is already zero, so the next
                        // AddRef will run Init again.
                        Log.LogError("华夏SDK Fini 失败", ex.Message);
                    }
                }
                else
                {
                    Log.LogInfo("华夏SDK", $"Release 跳过 Fini（仍有 count={_refCount}，原因={reason ?? "-"}）");
                }
            }
        }

        public static string SearchDevicesRaw(int bufferSize = 8192)
        {
            // The buffer is at least 1024 bytes; a request of 500 becomes 1024.
            if (bufferSize < 1024) bufferSize = 1024;
            var buf = Marshal.AllocHGlobal(bufferSize);
            try
            {
                // Zero-filled, so the ANSI string read below ends at the first NUL.
                for (var i = 0; i < bufferSize; i++)
                    Marshal.WriteByte(buf, i, 0);
                HxSDK.ICE_IPCSDK_SearchDevPtr(buf);
                return Marshal.PtrToStringAnsi(buf)?.Trim() ?? "";
            }
            finally
            {
                // The unmanaged buffer is freed even if the native call throws.
                Marshal.FreeHGlobal(buf);
            }
        }

        private static string TryReadPeMachine(string path)
        {
            try
            {
                if (!File.Exists(path)) return null;
                using (var fs = File.OpenRead(path))
                using (var br = new BinaryReader(fs))
                {
                    // Offset 0x3C of a PE file holds the file offset of the PE header.
                    fs.Seek(0x3C, SeekOrigin.Begin);
                    var peOffset = br.ReadInt32();
                    // Rejects offsets that leave no room for the 4-byte signature and the 2-byte
                    // machine field.
                    if (peOffset <= 0 || peOffset > fs.Length - 6) return null;
                    fs.Seek(peOffset, SeekOrigin.Begin);
                    // The PE signature is the bytes 'P', 'E', 0, 0 read as a little-endian
                    // integer.
                    if (br.ReadUInt32() != 0x00004550) return null;
                    var machine = br.ReadUInt16();
                    // Machine codes not mapped to a name are returned as "0x" plus hex digits,
                    // which the bitness checks never treat as a mismatch.
                    switch (machine)
                    {
                        case 0x8664: return "x64";
                        case 0x014C: return "x86";
                        case 0xAA64: return "ARM64";
                        default: return "0x" + machine.ToString("X", CultureInfo.InvariantCulture);
                    }
                }
            }
            catch
            {
                // Any read error returns null, which callers treat as unknown.
                return null;
            }
        }
    }
}
