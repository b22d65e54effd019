using System;
using System.Threading.Tasks;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Exposes blob operations to processors.
/// </summary>
public interface IWitBlobService
{
    /// <summary>
    /// Returns the local path of a blob, downloading it first when no valid local copy exists yet.
    /// Treat the returned path as read-only; use <see cref="UploadFileAsync"/> to create a new blob instead of modifying an existing one.
    /// </summary>
    /// <param name="blobId">The identifier of the blob.</param>
    /// <returns>A task returning the absolute local path of the file.</returns>
    Task<string> GetLocalPathAsync(Guid blobId);

    /// <summary>
    /// Uploads an existing local file as a new blob.
    /// </summary>
    /// <param name="localFilePath">The absolute path of the file to upload.</param>
    /// <returns>A task returning the identifier of the newly created blob.</returns>
    Task<Guid> UploadFileAsync(string localFilePath);

    /// <summary>
    /// Uploads an in-memory payload as a new blob.
    /// </summary>
    /// <param name="data">The payload to upload.</param>
    /// <param name="fileName">The logical file name to persist in the blob metadata.</param>
    /// <returns>A task returning the identifier of the newly created blob.</returns>
    Task<Guid> UploadBytesAsync(byte[] data, string fileName);
}
