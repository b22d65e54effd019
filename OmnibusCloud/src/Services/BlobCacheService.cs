using System.Collections.Concurrent;
using ObneFen.Cloud.Contracts;
using ObneFen.Identity.Contracts.Shared.Results;
using Microsoft.Extensions.Logging;

namespace ObneFen.Cloud.Client.Services;

/// <summary>
/// Manages local caching of blobs downloaded from the server.
/// Downloads blob content once per blob ID, then serves from local cache.
/// Persists across application restarts. Orphaned entries are cleaned
/// on startup.
/// Uses per-blob semaphores to prevent concurrent downloads of the same blob.
/// </summary>
internal sealed partial class BlobCacheService
{
    /// <summary>
    /// Suffix appended to the in-cache filename while a download is in progress.
    /// The file is only renamed to its real name once all bytes have been written.
    /// On startup, a cache directory holding only <c>.partial</c> files is removed.
    /// </summary>
    internal const string PARTIAL_SUFFIX = ".partial";


    readonly Func<Task<IBlobChannel>> channelFactory;
    readonly string cacheDir;
    readonly ILogger logger;
    readonly long chunkedTransferThresholdBytes;
    readonly long downloadChunkBytes;
    readonly BlobTransferActivityTracker activityTracker;
    readonly ConcurrentDictionary<Guid, SemaphoreSlim> downloadLocks = new();
    readonly ConcurrentDictionary<Guid, string> blobFilePaths = new();
    readonly ConcurrentDictionary<Guid, DateTime> blobLastAccess = new();
    readonly object idlePruneLock = new();
    DateTime lastIdlePruneUtc = DateTime.UtcNow;

    /// <summary>Per-blob idle window before the local cache copy is evicted.</summary>
    static readonly TimeSpan BLOB_IDLE_TIME_TO_LIVE = TimeSpan.FromHours(6);

    /// <summary>Minimum interval between idle-prune passes.</summary>
    static readonly TimeSpan PRUNE_INTERVAL = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Backoff schedule between consecutive retries of a blob operation after a
    /// transient channel loss.
    /// </summary>
    static readonly TimeSpan[] CHUNK_DOWNLOAD_RECONNECT_DELAYS =
    {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(3),
        TimeSpan.FromSeconds(7),
    };


    static readonly TimeSpan UPLOAD_CHUNK_TTL = TimeSpan.FromHours(48);


    /// <param name="channelFactory">
    /// Delegate that returns the channel for the current Live state.
    /// Resolved per call so blob reads survive channel renegotiation
    /// (after sleep, reconnect).
    /// </param>
    /// <param name="cacheDir">Root directory for cached blob content.</param>
    /// <param name="logger">Logger.</param>
    /// <param name="chunkedTransferThresholdBytes">
    /// Uploads of blobs larger than this size go through the chunked
    /// transfer path (BeginUpload/AppendChunk/CompleteUpload) instead of
    /// sending the full payload as a single byte array. Also used as the upload
    /// chunk size. Sourced from ClientOptions.
    /// </param>
    /// <param name="downloadChunkBytes">
    /// Chunk size requested per DownloadBlobChunkAsync call. Sourced from
    /// ClientOptions; values &lt;=0 fall back to the historical 4 MB.
    /// </param>
    /// <param name="activityTracker">
    /// Optional tracker that wraps each chunked download with BeginTransfer/EndTransfer
    /// so concurrent Live ping heartbeats yield the channel mutex. Tests omit it.
    /// </param>
    public BlobCacheService(
        Func<Task<IBlobChannel>> channelFactory,
        string cacheDir,
        ILogger logger,
        long chunkedTransferThresholdBytes,
        long downloadChunkBytes = 0,
        BlobTransferActivityTracker activityTracker = null)
    {
        this.channelFactory = channelFactory;
        this.cacheDir = cacheDir;
        this.logger = logger;
        this.chunkedTransferThresholdBytes = chunkedTransferThresholdBytes;
        // Zero or a negative value selects 4 MB. Example: passing 0 gives 4,194,304 bytes per
        // chunk request.
        this.downloadChunkBytes = downloadChunkBytes > 0 ? downloadChunkBytes : 4 * 1024 * 1024;
        this.activityTracker = activityTracker;

        // Orphans are cleaned only when the directory already exists, because a directory just
        // created cannot hold any.
        if (!Directory.Exists(cacheDir))
            Directory.CreateDirectory(cacheDir);
        else
            CleanOrphanedDirectories();
    }


    /// <summary>
    /// Removes cache directories left behind by interrupted downloads
    /// (no final cached file, or only a leftover <c>.partial</c> file).
    /// </summary>
    void CleanOrphanedDirectories()
    {
        try
        {
            int removed = 0;
            foreach (string dir in Directory.GetDirectories(cacheDir))
            {
                try
                {
                    string[] files = Directory.GetFiles(dir);

                    // A directory is kept only when it holds at least one file without the partial
                    // suffix. Empty directories and directories holding only partial files are
                    // deleted. This also deletes partial files that a later resume could have
                    // used.
                    if (files.Length > 0
                        && files.Any(f => !f.EndsWith(PARTIAL_SUFFIX, StringComparison.Ordinal)))
                    {
                        continue;
                    }

                    Directory.Delete(dir, true);
                    removed++;
                }
                catch { /* ignore per-directory errors */ }
            }

            if (removed > 0)
                logger.LogInformation("Cleanup: removed {Count} partial/orphaned blob cache directories", removed);
        }
        catch { /* ignore */ }
    }


    /// <summary>
    /// Downloads a blob by ID, or returns the cached copy if already downloaded.
    /// Thread-safe: concurrent downloads of the same blob are serialized via per-blob locking.
    /// </summary>
    /// <param name="blobId">The blob ID to download.</param>
    /// <param name="expectedSizeBytes">
    /// Optional expected blob size in bytes, passed on to the download. Pass null if unknown.
    /// </param>
    /// <returns>Local file path to the downloaded blob content.</returns>
    public async Task<string> GetLocalPathAsync(Guid blobId, long? expectedSizeBytes = null)
    {
        MaybePruneIdle();

        // This fast path takes no lock. File.Exists guards against the directory having been
        // deleted by pruning, eviction or ClearAll since the path was recorded.
        if (blobFilePaths.TryGetValue(blobId, out string cached) && File.Exists(cached))
        {
            // Touch on every hit so the idle timer counts time-since-last-use.
            blobLastAccess[blobId] = DateTime.UtcNow;
            return cached;
        }


        SemaphoreSlim semaphore = downloadLocks.GetOrAdd(blobId, _ => new SemaphoreSlim(1, 1));
        await semaphore.WaitAsync();

        try
        {
            // Double-check after acquiring lock — another thread may have completed the download
            if (blobFilePaths.TryGetValue(blobId, out cached) && File.Exists(cached))
            {
                blobLastAccess[blobId] = DateTime.UtcNow;
                return cached;
            }


            string result = await DownloadBlobToCacheAsync(blobId, expectedSizeBytes);
            blobFilePaths[blobId] = result;
            blobLastAccess[blobId] = DateTime.UtcNow; // freshly downloaded counts as a use
            return result;
        }
        finally
        {
            semaphore.Release();
            // The semaphore is dropped from the map only once the path is recorded. A thread that
            // then arrives gets a fresh semaphore, while a thread already waiting on the old one
            // can still run; both find the recorded path. After a failed download the semaphore
            // stays, so a waiter and a newcomer never download the same blob at once.
            if (blobFilePaths.ContainsKey(blobId))
                downloadLocks.TryRemove(blobId, out _);
        }
    }


    /// <summary>
    /// Throttled idle-prune check, executed at most once per <see cref="PRUNE_INTERVAL"/>
    /// so the cost stays off the hot path.
    /// </summary>
    void MaybePruneIdle()
    {
        DateTime now = DateTime.UtcNow;

        lock (idlePruneLock)
        {
            // The clock check and its update happen under the lock, so only one caller per
            // interval goes on to prune. The prune itself runs outside the lock.
            if (now - lastIdlePruneUtc < PRUNE_INTERVAL)
                return;

            // The time is stamped before pruning, so a prune that throws is not retried until the
            // next interval.
            lastIdlePruneUtc = now;
        }

        PruneIdle(BLOB_IDLE_TIME_TO_LIVE, now);
    }


    /// <summary>
    /// Evicts cached blobs that haven't been accessed for at least <paramref name="maxIdle"/>.
    /// Internal visibility for tests.
    /// </summary>
    internal void PruneIdle(TimeSpan maxIdle, DateTime utcNow)
    {
        int evicted = 0;

        // ConcurrentDictionary allows removal while it is being enumerated, so entries can be
        // dropped inside this loop.
        foreach ((Guid blobId, DateTime lastAccess) in blobLastAccess)
        {
            if (utcNow - lastAccess < maxIdle)
                continue;

            // When the directory cannot be deleted, the entry stays tracked so a later pass
            // retries it. The blob's last-access time is not refreshed, so it stays eligible for
            // eviction.
            if (!EvictCacheEntryOnDisk(blobId))
                continue;

            blobFilePaths.TryRemove(blobId, out _);
            blobLastAccess.TryRemove(blobId, out _);
            evicted++;
        }

        if (evicted > 0)
            logger.LogInformation("PruneIdle: evicted {Count} idle blobs from cache", evicted);
    }


    /// <summary>
    /// Test helper: forge a blob's last-access timestamp so eviction can be verified
    /// without waiting for real elapsed time.
    /// </summary>
    internal void SetLastAccessForTest(Guid blobId, DateTime lastAccessUtc)
    {
        blobLastAccess[blobId] = lastAccessUtc;
    }


    /// <summary>
    /// Removes a cached blob from both the in-memory map and the on-disk cache directory.
    /// Used by callers that learn (via a stale-blob signal from the server) that the
    /// blob's content has been replaced and the cached copy is no longer valid.
    /// </summary>
    public void Evict(Guid blobId)
    {
        // When the disk delete fails, the in-memory path is kept and stays valid, because the file
        // still exists.
        if (!EvictCacheEntryOnDisk(blobId))
            return;

        blobFilePaths.TryRemove(blobId, out _);
        blobLastAccess.TryRemove(blobId, out _);
        logger.LogDebug("Evicted cache entry for blob {BlobId}", blobId);
    }


    /// <summary>
    /// Removes the on-disk cache directory for a blob. Returns false only if a directory
    /// existed and could not be deleted (so the caller can decide whether to drop its
    /// in-memory tracking too).
    /// </summary>
    bool EvictCacheEntryOnDisk(Guid blobId)
    {
        // Each blob has its own directory, named by its ID in "N" format: 32 hex digits with no
        // dashes.
        string blobDir = Path.Combine(cacheDir, blobId.ToString("N"));

        // A missing directory counts as evicted, so the in-memory entries for it are still
        // dropped.
        if (!Directory.Exists(blobDir))
            return true;

        try
        {
            Directory.Delete(blobDir, true);
            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to evict cache entry for blob {BlobId}", blobId);
            return false;
        }
    }


    /// <summary>Removes all cached blob content. Used on disconnect.</summary>
    public void ClearAll()
    {
        // The maps are cleared before the disk, so even if some directory deletes fail, nothing is
        // still reported as cached.
        blobFilePaths.Clear();
        blobLastAccess.Clear();

        if (Directory.Exists(cacheDir))
        {
            foreach (string dir in Directory.GetDirectories(cacheDir))
            {
                try { Directory.Delete(dir, true); }
                catch (Exception ex) { logger.LogWarning(ex, "Failed to delete blob cache directory {Dir}", dir); }
            }
        }

        logger.LogInformation("Blob cache cleared");
    }


    /// <summary>
    /// Uploads a local file as a blob (using chunked transfer if it exceeds the threshold).
    /// </summary>
    /// <param name="localFilePath">Path to the file to upload.</param>
    /// <returns>The server-assigned blob ID.</returns>
    public async Task<Guid> UploadFileAsync(string localFilePath)
    {
        FileInfo fileInfo = new(localFilePath);
        string fileName = Path.GetFileName(localFilePath);

        // The size is compared with a strict greater-than, so a file exactly at the threshold is
        // sent in a single call. The file's length is read once here and reused as the declared
        // upload size.
        if (fileInfo.Length > chunkedTransferThresholdBytes)
            return await UploadFileInChunksAsync(localFilePath, fileInfo.Length, fileName);

        byte[] data = await File.ReadAllBytesAsync(localFilePath);
        return await UploadBytesAsync(data, fileName);
    }


    /// <summary>
    /// Uploads in-memory bytes as a blob (using chunked transfer if they exceed the threshold).
    /// </summary>
    /// <param name="data">The bytes to upload.</param>
    /// <param name="fileName">File name to associate with the new blob.</param>
    /// <returns>The server-assigned blob ID.</returns>
    public async Task<Guid> UploadBytesAsync(byte[] data, string fileName)
    {
        if (data.Length > chunkedTransferThresholdBytes)
            return await UploadInChunksAsync(data, fileName);

        IBlobChannel channel = await channelFactory();
        Result<Guid> result = await channel.UploadBlobAsync(data, fileName);

        if (!result.IsSuccess)
            throw new InvalidOperationException($"Blob upload failed: {result.ErrorMessage}");

        logger.LogInformation("Blob uploaded: {BlobId} ({FileName}, {Size:N0} bytes)", result.Data, fileName, data.Length);
        return result.Data;
    }


    /// <summary>Uploads data using chunked transfer for large payloads; cancels the upload session on failure.</summary>
    async Task<Guid> UploadInChunksAsync(byte[] data, string fileName)
    {
        IBlobChannel channel = await channelFactory();
        Result<Guid> begin = await channel.BeginBlobUploadAsync(fileName, data.Length);

        if (!begin.IsSuccess)
            throw new InvalidOperationException($"Failed to begin blob upload: {begin.ErrorMessage}");

        Guid sessionId = begin.Data;
        // The upload chunk size equals the threshold, capped to what fits in an int. A payload
        // just over the threshold therefore goes as one full chunk plus a small tail.
        int chunkSize = (int)Math.Min(chunkedTransferThresholdBytes, int.MaxValue);

        try
        {
            int chunkIndex = 0;

            for (int offset = 0; offset < data.Length; offset += chunkSize)
            {
                int remaining = Math.Min(chunkSize, data.Length - offset);
                byte[] chunk = new byte[remaining];

                Array.Copy(data, offset, chunk, 0, remaining);

                Result appendResult = await channel.AppendBlobChunkAsync(sessionId, chunkIndex, chunk);

                if (!appendResult.IsSuccess)
                    throw new InvalidOperationException($"Failed to append chunk: {appendResult.ErrorMessage}");

                chunkIndex++;
            }

            Result<Guid> complete = await channel.CompleteBlobUploadAsync(sessionId);

            if (!complete.IsSuccess)
                throw new InvalidOperationException($"Failed to complete blob upload: {complete.ErrorMessage}");

            logger.LogInformation("Blob uploaded (chunked): {BlobId} ({FileName}, {Size:N0} bytes)", complete.Data, fileName, data.Length);
            return complete.Data;
        }
        catch
        {
            // Any failure after Begin, including one from Complete, cancels the server session so
            // it is not left open. An exception from the cancel call replaces the original one.
            await channel.CancelBlobUploadAsync(sessionId);
            throw;
        }
    }


    /// <summary>Uploads a file using chunked transfer, reading and sending in chunks; cancels the upload session on failure.</summary>
    async Task<Guid> UploadFileInChunksAsync(string localFilePath, long fileLength, string fileName)
    {
        IBlobChannel channel = await channelFactory();
        Result<Guid> begin = await channel.BeginBlobUploadAsync(fileName, fileLength);

        if (!begin.IsSuccess)
            throw new InvalidOperationException($"Failed to begin blob upload: {begin.ErrorMessage}");

        Guid sessionId = begin.Data;
        int chunkSize = (int)Math.Min(chunkedTransferThresholdBytes, int.MaxValue);

        try
        {
            using FileStream stream = File.OpenRead(localFilePath);
            byte[] buffer = new byte[chunkSize];
            int chunkIndex = 0;
            int bytesRead;

            while ((bytesRead = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length))) > 0)
            {
                // The bytes are copied out of the buffer because the buffer is reused on the next
                // read. ReadAsync may return fewer bytes than the chunk size before the end of the
                // file, so chunks can vary in size.
                byte[] chunk = buffer[..bytesRead].ToArray();
                Result appendResult = await channel.AppendBlobChunkAsync(sessionId, chunkIndex, chunk);

                if (!appendResult.IsSuccess)
                    throw new InvalidOperationException($"Failed to append chunk: {appendResult.ErrorMessage}");

                chunkIndex++;
            }


            Result<Guid> complete = await channel.CompleteBlobUploadAsync(sessionId);

            if (!complete.IsSuccess)
                throw new InvalidOperationException($"Failed to complete blob upload: {complete.ErrorMessage}");

            logger.LogInformation("Blob uploaded (chunked): {BlobId} ({FileName}, {Size:N0} bytes)", complete.Data, fileName, fileLength);
            return complete.Data;
        }
        catch
        {
            // Same cancellation rule as the in-memory path. The file stream is already disposed by
            // the time this runs, because the using scope has ended.
            await channel.CancelBlobUploadAsync(sessionId);
            throw;
        }
    }


    /// <summary>
    /// Downloads a whole blob in a single call and writes it to <paramref name="filePath"/>.
    /// A failed first attempt is logged and retried once.
    /// </summary>
    async Task DownloadBlobDirectAsync(Guid blobId, string filePath)
    {
        const int maxAttempts = 2;
        Exception lastException = null;

        // A failure on the first attempt is logged and retried. A failure on the second attempt
        // skips that filter, is caught by the next clause, and is rethrown.
        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                // The channel is resolved again on each attempt, so the retry can use a channel
                // that has been renegotiated.
                IBlobChannel channel = await channelFactory();
                Result<byte[]> result = await channel.DownloadBlobAsync(blobId);

                if (!result.IsSuccess || result.Data == null)
                    throw new InvalidOperationException($"Failed to download blob: {result.ErrorMessage}");

                await File.WriteAllBytesAsync(filePath, result.Data);
                logger.LogInformation("Blob downloaded: {BlobId} -> {FilePath} ({Size:N0} bytes)", blobId, filePath, result.Data.Length);
                return;
            }
            catch (Exception ex) when (attempt < maxAttempts)
            {
                lastException = ex;
                logger.LogWarning(ex,
                    "Blob download attempt {Attempt} of {Max} failed for {BlobId} — retrying",
                    attempt, maxAttempts, blobId);
            }
            catch (Exception ex)
            {
                lastException = ex;
                break;
            }
        }

        // The loop always ends either by returning or by setting lastException, so the fallback
        // message is only a guard.
        throw lastException ?? new InvalidOperationException($"Failed to download blob {blobId}");
    }


    /// <summary>
    /// Downloads blob content in chunks via <see cref="DownloadBlobChunkAsync"/>. Each chunk
    /// is fetched and written immediately to a <c>.partial</c> file, so memory is bounded to
    /// one chunk regardless of blob size. On full success the file is moved to
    /// <paramref name="filePath"/>. On failure the partial is kept so the next attempt can
    /// resume from its current byte offset.
    /// </summary>
    async Task DownloadBlobInChunksAsync(Guid blobId, long totalSize, string filePath)
    {
        string partialPath = filePath + PARTIAL_SUFFIX;
        int chunkSize = (int)Math.Min(downloadChunkBytes, int.MaxValue);

        // BeginTransfer sits outside the try, but EndTransfer runs in finally. If BeginTransfer
        // throws, EndTransfer is not called.
        activityTracker?.BeginTransfer();

        try
        {
            await using (FileStream stream = new(partialPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                // Resume semantics: the partial file's on-disk length is the byte
                // offset the next chunk request should start at. Trim anything past
                // the expected total (corrupt partial) so we don't claim "complete"
                // immediately; the SetLength(0) below forces a full restart in that case.
                long offset = stream.Length;

                if (offset > totalSize)
                {
                    logger.LogWarning(
                        "Blob {BlobId} partial cache ({PartialSize:N0}) exceeds expected total ({Total:N0}) — discarding and restarting",
                        blobId, offset, totalSize);

                    stream.SetLength(0);
                    offset = 0;
                }
                else if (offset > 0)
                {
                    logger.LogInformation(
                        "Resuming blob download for {BlobId} from byte {Offset:N0} of {Total:N0} ({Percent:F0}% already on disk)",
                        blobId, offset, totalSize, offset * 100.0 / totalSize);
                }

                stream.Seek(offset, SeekOrigin.Begin);

                // Derived from the resumed byte offset, so it matches the index the chunk would
                // have had in a fresh run. Example: 10 MB already on disk with 4 MB chunks gives
                // index 2. It drives the progress log and the failure message; the request itself
                // is keyed by offset.
                int chunkIndex = (int)(offset / chunkSize);
                DateTime chunkLoopStarted = DateTime.UtcNow;
                long bytesAtChunkLoopStart = offset;

                while (offset < totalSize)
                {
                    int toRead = (int)Math.Min(chunkSize, totalSize - offset);

                    byte[] chunk;

                    try
                    {
                        chunk = await DownloadBlobChunkAsync(blobId, offset, toRead);
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex,
                            "Blob chunk download failed for {BlobId} at chunk {Chunk} (offset {Offset:N0} of {Total:N0}, {Elapsed:F0}s elapsed, {Kept:N0} bytes preserved in partial)",
                            blobId, chunkIndex, offset, totalSize,
                            (DateTime.UtcNow - chunkLoopStarted).TotalSeconds, offset);
                        // The exception is rethrown with the partial file left in place. The next
                        // call resumes from this offset instead of starting again.
                        throw;
                    }

                    // An empty chunk would leave the offset unchanged, and this loop would then
                    // repeat the same request forever. Failing here keeps the bytes received so
                    // far in the partial file.
                    if (chunk.Length == 0)
                    {
                        throw new InvalidOperationException(
                            $"Blob chunk download returned no data at offset {offset}");
                    }

                    // The chunk is flushed before the offset advances, so the partial file's
                    // length never claims bytes that were not written. The next resume depends on
                    // that length being accurate.
                    await stream.WriteAsync(chunk);
                    await stream.FlushAsync();
                    offset += chunk.Length;
                    chunkIndex++;
                    activityTracker?.ReportProgress();

                    // Progress every 8 chunks (~32 MB with the default 4 MB chunk size)
                    if (chunkIndex % 8 == 0)
                    {
                        double elapsedSec = (DateTime.UtcNow - chunkLoopStarted).TotalSeconds;
                        // The rate counts only bytes fetched in this run, not bytes resumed from
                        // an earlier partial file.
                        double mbPerSec = elapsedSec > 0 ? (offset - bytesAtChunkLoopStart) / elapsedSec / (1024.0 * 1024.0) : 0;
                        logger.LogInformation(
                            "Blob download {BlobId}: {Downloaded:N0} / {Total:N0} bytes ({Percent:F0}%) @ {MbPerSec:F1} MB/s",
                            blobId, offset, totalSize, offset * 100.0 / totalSize, mbPerSec);
                    }
                }
            }

            // Stream disposed above (closes the file handle); now safe to move,
            // overwriting any existing file at the final path.
            File.Move(partialPath, filePath, overwrite: true);

            logger.LogInformation("Blob downloaded (chunked): {BlobId} -> {FilePath} ({Size:N0} bytes)", blobId, filePath, totalSize);
        }
        finally
        {
            activityTracker?.EndTransfer();
        }
    }
}
