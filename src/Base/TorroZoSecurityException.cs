namespace TorroZo.Common;

public class TorroZoSecurityException : TorroZoException
{
    public TorroZoSecurityException(string message) : base(message)
    {
    }
}
