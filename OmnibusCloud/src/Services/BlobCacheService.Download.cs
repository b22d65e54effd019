using ObneFen.Cloud.Contracts;
using ObneFen.Identity.Contracts.Shared.Results;
using ObneFen.Shared.Storage.Providers;
using Microsoft.Extensions.Logging;

namespace ObneFen.Cloud.Client.Services;

/// <summary>
/// Download half of the blob cache: fills <c>cacheDir/{blobId:N}/{real file name}</c>, in one call
/// up to the chunk threshold, else in chunks that resume from the <c>.partial</c> file.
/// </summary>
internal sealed partial class BlobCacheService
{
    /// <summary>
    /// Downloads a blob into its cache directory and returns the final path. A completed file left
    /// there by an earlier run is used as is.
    /// </summary>
    async Task<string> DownloadBlobToCacheAsync(Guid blobId, long? expectedSizeBytes)
    {
        string blobDir = Path.Combine(cacheDir, blobId.ToString("N"));
        Directory.CreateDirectory(blobDir);

        string existing = Directory.GetFiles(blobDir).FirstOrDefault(f => !f.EndsWith(PARTIAL_SUFFIX, StringComparison.Ordinal));

        if (existing != null)
        {
            logger.LogDebug("Blob {BlobId} served from the cache left by an earlier run: {FilePath}", blobId, existing);
            return existing;
        }

        // The metadata gives the real file name, and the size when the caller does not know it.
        IBlobChannel channel = await channelFactory();
        Result<BlobInfo> info = await channel.GetBlobInfoAsync(blobId);

        if (!info.IsSuccess || info.Data == null)
            throw new InvalidOperationException($"Failed to read blob info for {blobId}: {info.ErrorMessage}");

        string fileName = Path.GetFileName(info.Data.FileName);
        string filePath = Path.Combine(blobDir, string.IsNullOrWhiteSpace(fileName) ? blobId.ToString("N") : fileName);
        long totalSize = expectedSizeBytes ?? info.Data.SizeBytes;

        if (totalSize > chunkedTransferThresholdBytes)
            await DownloadBlobInChunksAsync(blobId, totalSize, filePath);
        else
            await DownloadBlobDirectAsync(blobId, filePath);

        return filePath;
    }


    /// <summary>
    /// Downloads one range of a blob. The channel is resolved again for every attempt; a lost
    /// channel is retried after each of <see cref="CHUNK_DOWNLOAD_RECONNECT_DELAYS"/>, while a
    /// refusal from the server fails at once.
    /// </summary>
    async Task<byte[]> DownloadBlobChunkAsync(Guid blobId, long offset, int length)
    {
        for (int attempt = 0; ; attempt++)
        {
            Result<byte[]> result;

            try
            {
                IBlobChannel channel = await channelFactory();
                result = await channel.DownloadBlobChunkAsync(blobId, offset, length);
            }
            catch (Exception ex) when (attempt < CHUNK_DOWNLOAD_RECONNECT_DELAYS.Length)
            {
                logger.LogWarning(ex,
                    "Blob chunk request for {BlobId} at offset {Offset:N0} failed — retrying in {Delay}",
                    blobId, offset, CHUNK_DOWNLOAD_RECONNECT_DELAYS[attempt]);
                await Task.Delay(CHUNK_DOWNLOAD_RECONNECT_DELAYS[attempt]);
                continue;
            }

            if (!result.IsSuccess || result.Data == null)
                throw new InvalidOperationException($"Failed to download blob chunk at offset {offset}: {result.ErrorMessage}");

            return result.Data;
        }
    }
}
