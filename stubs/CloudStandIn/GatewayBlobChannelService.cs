// CloudStandIn gateway part: blob storage in a folder (one sub-folder per blob id holding the file under its
// real name) and the stand-in's side of the blob channel. Not the real cloud storage.
using System.Collections.Concurrent;
using ObneFen.Cloud.Contracts;
using ObneFen.Identity.Contracts.Shared.Results;
using ObneFen.Shared.Storage.Providers;

namespace CloudStandIn;

/// <summary>Blobs stored as files: <c>{folder}/{id:N}/{file name}</c>.</summary>
public sealed class GatewayBlobStore
{
    private readonly string _folder;

    public GatewayBlobStore(string folder)
    {
        _folder = folder;
        Directory.CreateDirectory(folder);
    }

    /// <summary>Path of the blob's content file, or null when there is no such blob.</summary>
    public string? PathOf(Guid blobId)
    {
        var dir = Path.Combine(_folder, blobId.ToString("N"));
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Where(f => !f.EndsWith(".upload", StringComparison.Ordinal)).FirstOrDefault() : null;
    }

    /// <summary>Stores content under a blob id (kept when it already exists).</summary>
    public void Put(Guid blobId, string fileName, Func<Stream> content)
    {
        if (PathOf(blobId) != null)
        {
            return;
        }

        var dir = Directory.CreateDirectory(Path.Combine(_folder, blobId.ToString("N"))).FullName;
        var staging = Path.Combine(dir, SafeName(fileName) + ".upload");

        using (var source = content())
        using (var target = File.Create(staging))
        {
            source.CopyTo(target);
        }

        File.Move(staging, Path.Combine(dir, SafeName(fileName)), true);
    }

    /// <summary>Starts an upload whose content arrives in chunks; returns the file the chunks go to.</summary>
    public string BeginUpload(Guid blobId, string fileName)
    {
        var dir = Directory.CreateDirectory(Path.Combine(_folder, blobId.ToString("N"))).FullName;
        var staging = Path.Combine(dir, SafeName(fileName) + ".upload");
        File.Create(staging).Dispose();
        return staging;
    }

    public bool Delete(Guid blobId)
    {
        var dir = Path.Combine(_folder, blobId.ToString("N"));

        if (!Directory.Exists(dir))
        {
            return false;
        }

        Directory.Delete(dir, true);
        return true;
    }

    private static string SafeName(string fileName)
    {
        var name = Path.GetFileName(fileName);
        return string.IsNullOrWhiteSpace(name) ? "blob" : name;
    }
}

/// <summary>The blob channel over <see cref="GatewayBlobStore"/>.</summary>
public sealed class GatewayBlobChannelService : IBlobChannel
{
    private static readonly ConcurrentDictionary<Guid, Upload> Uploads = new();
    private readonly GatewayBlobStore _store;

    public GatewayBlobChannelService(GatewayBlobStore store)
    {
        _store = store;
    }

    public Task<Result<Guid>> UploadBlobAsync(byte[] data, string fileName)
    {
        var blobId = Guid.NewGuid();
        _store.Put(blobId, fileName, () => new MemoryStream(data));
        return Task.FromResult(Result<Guid>.Success(blobId));
    }

    public Task<Result<Guid>> BeginBlobUploadAsync(string fileName, long totalSize)
    {
        var uploadId = Guid.NewGuid();
        Uploads[uploadId] = new Upload(_store.BeginUpload(uploadId, fileName), totalSize);
        return Task.FromResult(Result<Guid>.Success(uploadId));
    }

    public Task<Result> AppendBlobChunkAsync(Guid uploadId, int chunkIndex, byte[] data)
    {
        if (!Uploads.TryGetValue(uploadId, out var upload))
        {
            return Task.FromResult(Result.NotFound($"Upload {uploadId} is unknown"));
        }

        lock (upload)
        {
            if (chunkIndex != upload.NextChunk)
            {
                return Task.FromResult(Result.Failure($"Chunk {chunkIndex} arrived, chunk {upload.NextChunk} was expected"));
            }

            using (var stream = new FileStream(upload.Path, FileMode.Append))
            {
                stream.Write(data);
            }

            upload.NextChunk++;
        }

        return Task.FromResult(Result.Success());
    }

    public Task<Result<Guid>> CompleteBlobUploadAsync(Guid uploadId)
    {
        if (!Uploads.TryRemove(uploadId, out var upload))
        {
            return Task.FromResult(Result<Guid>.NotFound($"Upload {uploadId} is unknown"));
        }

        var length = new FileInfo(upload.Path).Length;

        if (length != upload.TotalSize)
        {
            File.Delete(upload.Path);
            return Task.FromResult(Result<Guid>.Failure($"Upload holds {length} bytes, {upload.TotalSize} were announced"));
        }

        // The upload id becomes the blob id.
        File.Move(upload.Path, upload.Path[..^".upload".Length], true);
        return Task.FromResult(Result<Guid>.Success(uploadId));
    }

    public Task<Result> CancelBlobUploadAsync(Guid uploadId)
    {
        if (Uploads.TryRemove(uploadId, out _))
        {
            _store.Delete(uploadId);
        }

        return Task.FromResult(Result.Success());
    }

    public async Task<Result<byte[]>> DownloadBlobAsync(Guid blobId)
    {
        var path = _store.PathOf(blobId);
        return path == null ? Result<byte[]>.NotFound($"Blob {blobId} is unknown") : Result<byte[]>.Success(await File.ReadAllBytesAsync(path));
    }

    public async Task<Result<byte[]>> DownloadBlobChunkAsync(Guid blobId, long offset, int length)
    {
        var path = _store.PathOf(blobId);

        if (path == null)
        {
            return Result<byte[]>.NotFound($"Blob {blobId} is unknown");
        }

        await using var stream = File.OpenRead(path);

        if (offset < 0 || length < 0 || offset > stream.Length)
        {
            return Result<byte[]>.Failure($"Range {offset}+{length} is outside the blob ({stream.Length} bytes)");
        }

        var buffer = new byte[Math.Min(length, stream.Length - offset)];
        stream.Seek(offset, SeekOrigin.Begin);
        await stream.ReadExactlyAsync(buffer);
        return Result<byte[]>.Success(buffer);
    }

    public Task<Result<BlobInfo>> GetBlobInfoAsync(Guid blobId)
    {
        var path = _store.PathOf(blobId);
        return Task.FromResult(path == null
            ? Result<BlobInfo>.NotFound($"Blob {blobId} is unknown")
            : Result<BlobInfo>.Success(new BlobInfo { FileName = Path.GetFileName(path), SizeBytes = new FileInfo(path).Length }));
    }

    public Task<Result> DeleteBlobAsync(Guid blobId) =>
        Task.FromResult(_store.Delete(blobId) ? Result.Success() : Result.NotFound($"Blob {blobId} is unknown"));

    private sealed class Upload(string path, long totalSize)
    {
        public string Path { get; } = path;
        public long TotalSize { get; } = totalSize;
        public int NextChunk { get; set; }
    }
}
