/*
 * Builds the vendor-specific session for a lane binding, but only when the lane has a camera, an
 * IP and a vendor whose section is enabled in the options. Every session gets an HttpClient taken
 * from the named "CameraPreview" client.
 */
using CarParking.FeeClient.Configuration;

namespace CarParking.FeeClient.Camera;

public sealed class LaneCameraFactory : ILaneCameraFactory
{
    private readonly FeeClientOptions _options;
    private readonly IHttpClientFactory _httpFactory;

    public LaneCameraFactory(FeeClientOptions options, IHttpClientFactory httpFactory)
    {
        _options = options;
        _httpFactory = httpFactory;
    }

    /// <summary>
    /// Returns null when there is no camera, the IP is blank, or the vendor is disabled or not
    /// listed.
    /// </summary>
    public ILaneCameraSession? Create(LaneCameraBindInfo bind)
    {
        if (!bind.HasCamera || string.IsNullOrWhiteSpace(bind.Ip))
        {
            return null;
        }

        // A missing Camera section falls back to default CameraOptions.
        var cam = _options.Camera ?? new CameraOptions();
        var http = _httpFactory.CreateClient("CameraPreview");
        return bind.Vendor switch
        {
            CameraVendor.ZS or CameraVendor.ZS_HW
                when cam.Zs.Enabled => new ZsLaneCameraSession(bind, cam, http),
            CameraVendor.HX or CameraVendor.HX_HW
                when cam.Hx.Enabled => new HxLaneCameraSession(bind, cam, http),
            CameraVendor.QY when cam.Qy.Enabled => new QyLaneCameraSession(bind, cam, http),
            CameraVendor.XLT when cam.Xlt.Enabled => new XltLaneCameraSession(bind, cam, http),
            _ => null
        };
    }
}
