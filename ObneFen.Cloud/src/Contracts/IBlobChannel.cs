using System;
using System.Threading.Tasks;
using ObneFen.Identity.Contracts.Shared.Results;
using ObneFen.Common.Proxy.Attributes;
using ObneFen.Shared.Storage.Providers;

namespace ObneFen.Cloud.Contracts
{
    /// <summary>
    /// Defines the blob channel for uploading and downloading large binary data (ProcessingFiles).
    /// This channel is used for data that is too large for regular MemoryPack serialization.
    /// </summary>
    [ProxyTarget("BlobChannelProxy")]
    public interface IBlobChannel
    {
        /// <summary>
        /// Uploads a blob/file for use in script execution.
        /// </summary>
        /// <param name="data">Binary data of the file to upload.</param>
        /// <param name="fileName">Original file name with extension (used to determine content type).</param>
        /// <returns>A result containing the unique identifier of the uploaded blob.</returns>
        Task<Result<Guid>> UploadBlobAsync(byte[] data, string fileName);

        /// <summary>
        /// Begins a chunked blob upload.
        /// </summary>
        /// <param name="fileName">Original file name with extension.</param>
        /// <param name="totalSize">Expected total size in bytes.</param>
        /// <returns>A result containing the unique identifier of the upload.</returns>
        Task<Result<Guid>> BeginBlobUploadAsync(string fileName, long totalSize);

        /// <summary>
        /// Appends a chunk to an ongoing blob upload.
        /// </summary>
        /// <param name="uploadId">The ongoing upload identifier.</param>
        /// <param name="chunkIndex">Zero-based index of this chunk.</param>
        /// <param name="data">Binary data of the chunk.</param>
        /// <returns>A result indicating success or an error message.</returns>
        Task<Result> AppendBlobChunkAsync(Guid uploadId, int chunkIndex, byte[] data);

        /// <summary>
        /// Completes a chunked blob upload.
        /// </summary>
        /// <param name="uploadId">The ongoing upload identifier.</param>
        /// <returns>A result containing the unique identifier of the completed blob.</returns>
        Task<Result<Guid>> CompleteBlobUploadAsync(Guid uploadId);

        /// <summary>
        /// Cancels an ongoing blob upload.
        /// </summary>
        /// <param name="uploadId">The ongoing upload identifier.</param>
        /// <returns>A result indicating success or an error message.</returns>
        Task<Result> CancelBlobUploadAsync(Guid uploadId);

        /// <summary>
        /// Downloads a blob by its identifier.
        /// </summary>
        /// <param name="blobId">The unique identifier of the blob.</param>
        /// <returns>A result containing the blob's binary data.</returns>
        Task<Result<byte[]>> DownloadBlobAsync(Guid blobId);

        /// <summary>
        /// Downloads a range of a blob's content.
        /// </summary>
        /// <param name="blobId">The unique identifier of the blob.</param>
        /// <param name="offset">Zero-based byte offset to start reading from.</param>
        /// <param name="length">Number of bytes to read.</param>
        /// <returns>A result containing the requested binary data.</returns>
        Task<Result<byte[]>> DownloadBlobChunkAsync(Guid blobId, long offset, int length);

        /// <summary>
        /// Gets metadata about a blob without downloading its content.
        /// </summary>
        /// <param name="blobId">The unique identifier of the blob.</param>
        /// <returns>A result containing blob metadata.</returns>
        Task<Result<BlobInfo>> GetBlobInfoAsync(Guid blobId);

        /// <summary>
        /// Deletes a blob.
        /// </summary>
        /// <param name="blobId">The unique identifier of the blob to delete.</param>
        /// <returns>A result indicating success or an error message.</returns>
        Task<Result> DeleteBlobAsync(Guid blobId);
    }
}
