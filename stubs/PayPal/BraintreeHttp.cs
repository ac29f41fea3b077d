// Replacement of the BraintreeHttp package (the HTTP layer of PayPal's v1 SDK): only the members
// src/ uses.
using System.Net;

namespace BraintreeHttp;

public class HttpRequest
{
    public object Body { get; protected set; }
}

public class HttpResponse(HttpStatusCode statusCode, object result)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
    public T Result<T>() => (T)result;
}

public class HttpException(HttpStatusCode statusCode, string message) : IOException(message)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
}
