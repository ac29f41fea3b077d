namespace TorroZo.Common;

/// <summary>A request that would reach what it may not: another account's data, a path outside its storage.</summary>
public class TorroZoSecurityException : TorroZoException
{
    public TorroZoSecurityException(string message) : base(message) { }
}
