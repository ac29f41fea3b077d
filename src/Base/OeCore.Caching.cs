// The namespace OeCore.Caching that the managers import; no cache is kept (reads go to the database).
namespace OeCore.Caching;

internal static class CachingNamespace;
