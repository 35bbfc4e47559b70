/*
 * The booth client's settings, read by App from the "FeeClient" section of appsettings.json and
 * written back by AppSettingsService in the same shape. One FeeClientOptions instance is shared
 * through the service container, and every sub-object (Camera, Device, Device.Sdk and the vendor
 * blocks) is created with the object, so readers can go straight to a nested value even when the
 * file has no such section. The defaults are those the code falls back to: the fee server on
 * 127.0.0.1:5000, SignalR on, MQTT off, cameras owned by this booth (Local mode), every vendor
 * enabled, an offline queue of 500 items retried every 3 seconds, and the API used when a local
 * device action fails.
 */
namespace CarParking.FeeClient.Configuration;

/// <summary>收费端配置（appsettings.json 的 FeeClient 节）。</summary>
public sealed class FeeClientOptions
{
    /// <summary>收费服务器地址，不带结尾斜杠。</summary>
    public string ApiBaseUrl { get; set; } = "http://127.0.0.1:5000";
    public string MqttHost { get; set; } = "127.0.0.1";
    public int MqttPort { get; set; } = 1883;
    public string MqttTopic { get; set; } = "carparking/feeclient/#";
    /// <summary>true 时使用内存演示数据，不连服务器。</summary>
    public bool UseMock { get; set; }
    public bool UseSignalR { get; set; } = true;
    public bool UseMqtt { get; set; }
    /// <summary>"Dark" 或 "Light"；除 "Light" 外均按深色处理。</summary>
    public string Theme { get; set; } = "Dark";
    public string Language { get; set; } = "zh-CN";
    public CameraOptions Camera { get; set; } = new();
    public DeviceOptions Device { get; set; } = new();
}

/// <summary>相机预览与连接参数。</summary>
public sealed class CameraOptions
{
    public bool EnablePreview { get; set; } = true;
    /// <summary>"Local" 表示本机直连相机 SDK；其他值为远程（盒子持有相机）。</summary>
    public string ControlMode { get; set; } = "Local";
    public int SnapshotIntervalMs { get; set; } = 1000;
    public string DefaultUser { get; set; } = "admin";
    public string DefaultPassword { get; set; } = "admin";
    public string NativeSdkRoot { get; set; } = "";
    public bool TryNativeSdk { get; set; } = true;
    public VendorCameraOptions Zs { get; set; } = new() { DefaultPort = 80 };
    public VendorCameraOptions Hx { get; set; } = new() { DefaultPort = 80, PreviewPort = 9999 };
    public VendorCameraOptions Qy { get; set; } = new() { DefaultPort = 30000 };
    public VendorCameraOptions Xlt { get; set; } = new() { DefaultPort = 80 };
}

/// <summary>单个相机厂商的预览参数。</summary>
public sealed class VendorCameraOptions
{
    public bool Enabled { get; set; } = true;
    public int DefaultPort { get; set; }
    /// <summary>预览端口（华夏 WebSocket 预览）；0 表示用默认值。</summary>
    public int PreviewPort { get; set; }
    /// <summary>快照地址模板，可含 {ip}、{port}、{user}、{pass}；为空则不做嵌入预览。</summary>
    public string? SnapshotUrlTemplate { get; set; }
}

/// <summary>本机设备（相机/闸机/LED）与回调参数。</summary>
public sealed class DeviceOptions
{
    /// <summary>"Local" 或 "Remote"，启动时与 Camera.ControlMode 对齐。</summary>
    public string Mode { get; set; } = "Local";
    /// <summary>回调服务器地址；为空时使用 ApiBaseUrl。</summary>
    public string BoxApiBaseUrl { get; set; } = "";
    public string CallbackPath { get; set; } = "/api/Device/Callback";
    /// <summary>与服务器 DeviceCallback:Token 相同的回调令牌。</summary>
    public string CallbackToken { get; set; } = "carparking-callback";
    public string CapturePath { get; set; } = "";
    /// <summary>离线队列目录，相对路径以程序目录为基准。</summary>
    public string OfflineQueuePath { get; set; } = "offline-queue";
    public string NativeRoot { get; set; } = "";
    public int OfflineQueueMaxItems { get; set; } = 500;
    public int RetryIntervalMs { get; set; } = 3000;
    /// <summary>本机设备操作失败时是否继续走服务器接口。</summary>
    public bool FallbackToApi { get; set; } = true;
    public DeviceSdkOptions Sdk { get; set; } = new();
}

/// <summary>各厂商 SDK 开关。</summary>
public sealed class DeviceSdkOptions
{
    public SdkVendorOptions Zs { get; set; } = new();
    public SdkVendorOptions Hx { get; set; } = new();
    public SdkVendorOptions Qy { get; set; } = new();
    public SdkVendorOptions Xlt { get; set; } = new();
}

/// <summary>单个厂商 SDK 的开关与原生库目录。</summary>
public sealed class SdkVendorOptions
{
    public bool Enabled { get; set; } = true;
    public string NativePath { get; set; } = "";
}
