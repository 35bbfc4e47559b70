/*
 * Small checks on text coming from settings and devices. IsIP accepts only a dotted IPv4 address
 * of four decimal parts, so "192.168.1.64" passes while "1" or "::1" do not.
 */
using System.Net;
using System.Net.Sockets;

namespace CarParking.Comm
{
    public static class Util
    {
        public static bool IsIP(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
                return false;
            ip = ip.Trim();
            return ip.Split('.').Length == 4
                && IPAddress.TryParse(ip, out var address)
                && address.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
