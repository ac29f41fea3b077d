namespace TorroZo;

/// <summary>The outcome of a call: its data, a message and whether it succeeded.</summary>
public class ResponseMessage
{
    public ResponseMessage() { }

    public ResponseMessage(string data, string message, bool isError = false, string code = null)
    {
        Data = data;
        Message = message;
        Success = !isError;
        Code = code;
    }

    public object Data { get; set; }
    public string Message { get; set; }
    public bool Success { get; set; }
    public string Code { get; set; }
}
