using ObneFen.Engine.Interfaces;

namespace ObneFen.Cloud.Client.Services;

/// <summary>
/// Adapts <see cref="BlobCacheService"/> to the <see cref="IWitBlobService"/> interface
/// that the engine uses for blob I/O.
/// </summary>
internal sealed class WitBlobServiceAdapter : IWitBlobService
{
    /// <summary>
    /// Every member passes straight through, so null results and exceptions come from the cache
    /// service unchanged.
    /// </summary>
    private readonly BlobCacheService _blobCacheService;

    public WitBlobServiceAdapter(BlobCacheService blobCacheService)
    {
        _blobCacheService = blobCacheService;
    }

    public Task<string?> GetLocalPathAsync(Guid blobId) =>
        _blobCacheService.GetLocalPathAsync(blobId);

    public Task<Guid> UploadFileAsync(string localFilePath) =>
        _blobCacheService.UploadFileAsync(localFilePath);

    public Task<Guid> UploadBytesAsync(byte[] data, string fileName) =>
        _blobCacheService.UploadBytesAsync(data, fileName);
}
