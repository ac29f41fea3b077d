/*
 * A named form of an account with its form.io template, plus its collection.
 */
namespace TorroZo.Common.Forms;

public class DataForm : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    public FormIoTemplateConfig FormIoTemplateConfig { get; set; }
}

public class DataFormCollection : BaseEntityCollection<DataForm>
{
}
