// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
namespace StatiGen.Core.Store;

/// <summary>
/// Where the generated site's files are kept.
/// </summary>
public interface IStore
{
    /// <summary>
    /// Null when there is no such file.
    /// </summary>
    byte[]? FileGetBytes(string path);
    string FileGetContentType(string path);
}
