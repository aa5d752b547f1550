// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
using Microsoft.AspNetCore.StaticFiles;

namespace StatiGen.Core.Store;

/// <summary>
/// Reads the files from disk.
/// </summary>
public class DiskStore : IStore
{
    private readonly FileExtensionContentTypeProvider _contentTypes = new();

    public byte[]? FileGetBytes(string path) => File.Exists(path) ? File.ReadAllBytes(path) : null;

    public string FileGetContentType(string path) =>
        _contentTypes.TryGetContentType(path, out var contentType) ? contentType : "application/octet-stream";
}
