/*
 * A file or directory with its name, length, content stream and child entries.
 */
namespace TorroZo.Common.Storage;

public class FileData
{
    public string FileName { get; set; }
    public bool IsDirectory { get; set; }
    public long Length { get; set; }
    public Stream Data { get; set; }
    public List<FileData> Children { get; set; }
}
