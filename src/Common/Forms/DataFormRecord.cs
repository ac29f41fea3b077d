/*
 * One stored record of a form, its data as a string-keyed map.
 */
namespace TorroZo.Common.Forms;

public class DataFormRecord : BaseEntity
{
    public long FormId { get; set; }
    public Dictionary<string, object> Data { get; set; }
}

public class DataFormRecordCollection : BaseEntityCollection<DataFormRecord>
{
}
