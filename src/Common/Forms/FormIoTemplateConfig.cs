namespace TorroZo.Common.Forms;

/// <summary>A form.io template: its components, each a JSON object.</summary>
public class FormIoTemplateConfig
{
    public List<Dictionary<string, object>> Components { get; set; } = new();
}
