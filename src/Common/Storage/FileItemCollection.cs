/*
 * A collection of file items; it adds no members to its base.
 */
namespace TorroZo.Common.Storage;

public class FileItemCollection : BaseEntityCollection<FileItem>;
