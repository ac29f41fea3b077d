/*
 * The IP address and user agent string of a remote caller.
 */
namespace TorroZo.Common.Security;

public class RemoteUserDetail
{
    public System.Net.IPAddress RemoteIp { get; set; }
    public string UserAgent { get; set; }
}
