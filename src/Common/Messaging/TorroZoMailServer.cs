namespace TorroZo.Common.Messaging;

/// <summary>A mail server allowed to deliver the platform's mail, known by its public IP address.</summary>
public class TorroZoMailServer : BaseEntity
{
    public TorroZoMailServer() { }

    public TorroZoMailServer(string serverName, string publicIpAddress) => (ServerName, PublicIpAddress) = (serverName, publicIpAddress);

    public string ServerName { get; set; }
    public string PublicIpAddress { get; set; }
}
