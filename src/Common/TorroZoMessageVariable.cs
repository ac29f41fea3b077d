using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace TorroZo.Common;

/// <summary>
/// A named value given to message templates and workflow criteria. After a JSON round trip Data is
/// turned back into the type DataFullClassName names.
/// </summary>
public class TorroZoMessageVariable
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string VariableName { get; set; }
    public object Data { get; set; }
    public string DataFullClassName { get; set; }

    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {
        var type = DataFullClassName.IsNullOrEmpty() ? null : Type.GetType(DataFullClassName);
        if (Data == null || type == null || type.IsInstanceOfType(Data)) return;
        try { Data = (Data as JToken ?? JToken.FromObject(Data)).ToObject(type); }
        catch (Exception) { /* kept as read */ }
    }
}
