namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Provides access to a local scratch storage location dedicated to
    /// temporary files produced while a processor runs, so processors never
    /// have to guess where on the file system they should write.
    /// </summary>
    public interface IWitTempStorage
    {
        /// <summary>
        /// Gets the root directory temporary files and scopes are created under.
        /// </summary>
        string RootPath { get; }

        /// <summary>
        /// Creates a uniquely-named scope directory, a label-prefixed subdirectory
        /// under <see cref="RootPath"/> suited to one self-contained unit of work.
        /// </summary>
        /// <param name="label">A human-readable prefix for the scope.</param>
        /// <returns>The absolute path of the newly created scope directory.</returns>
        string CreateScope(string label);

        /// <summary>
        /// Creates a uniquely-named temporary file path directly under
        /// <see cref="RootPath"/>, without creating the file itself.
        /// </summary>
        /// <param name="extension">
        /// The file extension, with or without the leading dot (null for none).
        /// </param>
        /// <returns>The absolute path of the newly allocated file path.</returns>
        string CreateTempFile(string extension = null);

        /// <summary>
        /// Deletes a scope directory, if it currently exists. Failures are swallowed:
        /// cleanup being best-effort must never mask the original outcome.
        /// </summary>
        /// <param name="scopePath">The scope directory to delete.</param>
        void DeleteScope(string scopePath);

        /// <summary>
        /// Deletes a single file, if it currently exists. Failures are swallowed:
        /// cleanup being best-effort must never mask the original outcome.
        /// </summary>
        /// <param name="path">The file to delete.</param>
        void DeleteFile(string path);
    }
}
