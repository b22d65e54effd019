// NetSparkleUpdater stand-in: a small local replacement for the update-download library the client names
// (not obtainable here), written from the client's calls only. This file: the Ed25519 check of a
// downloaded file against the signature its appcast item carries (NSec / libsodium).
using NetSparkleUpdater.Enums;
using NSec.Cryptography;

namespace NetSparkleUpdater.SignatureVerifiers
{
    public sealed class Ed25519Checker
    {
        private readonly PublicKey? publicKey;
        private readonly bool readFileInChunks;
        private readonly int chunkSize;

        /// <param name="mode">What is verified.</param>
        /// <param name="publicKey">The public key: raw 32 bytes, Base64.</param>
        /// <param name="publicKeyFile">A file holding the Base64 key, read when <paramref name="publicKey"/> is empty.</param>
        /// <param name="readFileInChunks">Read the file in blocks of <paramref name="chunkSize"/> bytes rather than at once.</param>
        /// <param name="chunkSize">Block size for reading the file.</param>
        public Ed25519Checker(SecurityMode mode, string publicKey, string publicKeyFile, bool readFileInChunks, int chunkSize)
        {
            SecurityMode = mode;
            this.readFileInChunks = readFileInChunks;
            this.chunkSize = chunkSize > 0 ? chunkSize : 1 << 20;

            string? keyText = publicKey;

            if (string.IsNullOrWhiteSpace(keyText) && !string.IsNullOrWhiteSpace(publicKeyFile) && File.Exists(publicKeyFile))
                keyText = File.ReadAllText(publicKeyFile).Trim();

            try
            {
                if (!string.IsNullOrWhiteSpace(keyText))
                    this.publicKey = PublicKey.Import(SignatureAlgorithm.Ed25519, Convert.FromBase64String(keyText), KeyBlobFormat.RawPublicKey);
            }
            catch (Exception exception) when (exception is FormatException or ArgumentException)
            {
                this.publicKey = null;
            }
        }

        public SecurityMode SecurityMode { get; }

        /// <summary>True when <paramref name="signature"/> (Base64) is a valid signature of the file by the key.</summary>
        public bool VerifyFile(string signature, string path)
        {
            if (publicKey is null || string.IsNullOrWhiteSpace(signature))
                return false;

            byte[] signatureBytes;

            try
            {
                signatureBytes = Convert.FromBase64String(signature);
            }
            catch (FormatException)
            {
                return false;
            }

            byte[] data = ReadFile(path);

            return SignatureAlgorithm.Ed25519.Verify(publicKey, data, signatureBytes);
        }

        private byte[] ReadFile(string path)
        {
            if (!readFileInChunks)
                return File.ReadAllBytes(path);

            using FileStream stream = File.OpenRead(path);
            using MemoryStream buffer = new();
            byte[] block = new byte[chunkSize];
            int read;

            while ((read = stream.Read(block, 0, block.Length)) > 0)
                buffer.Write(block, 0, read);

            return buffer.ToArray();
        }
    }
}
