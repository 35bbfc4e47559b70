/*
 * Saves the booth's settings to appsettings.json beside the program, under the "FeeClient"
 * section that App reads at start-up, in the same key layout (Camera and Device with their vendor
 * blocks). Other sections of the file are kept as they are. The file is written to a temporary
 * name first and then moved over the old one, so a failed write never leaves half a file. Current
 * is the options instance the service container shares, so the settings window and the rest of
 * the client edit and read the same object.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using CarParking.FeeClient.Configuration;

namespace CarParking.FeeClient.Services;

public sealed class AppSettingsService : IAppSettingsService
{
    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly string _filePath;

    public AppSettingsService(FeeClientOptions options)
    {
        Current = options;
        _filePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
    }

    public FeeClientOptions Current { get; }

    public async Task SaveAsync(FeeClientOptions options, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            JsonObject root;
            try
            {
                root = File.Exists(_filePath)
                    ? JsonNode.Parse(await File.ReadAllTextAsync(_filePath, ct).ConfigureAwait(false),
                        documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) as JsonObject ?? new JsonObject()
                    : new JsonObject();
            }
            catch (JsonException)
            {
                // 无法解析的旧文件整体重写
                root = new JsonObject();
            }

            root["FeeClient"] = JsonSerializer.SerializeToNode(options, WriteOptions);
            var temp = _filePath + ".tmp";
            await File.WriteAllTextAsync(temp, root.ToJsonString(WriteOptions), ct).ConfigureAwait(false);
            File.Move(temp, _filePath, overwrite: true);
        }
        finally
        {
            _gate.Release();
        }
    }
}
