using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// Provides utility methods for creating files containing deployment secrets.
    /// </summary>
    public class DeploymentSecretFileUtility
    {
        /// <summary>
        /// Two hex characters are one hash byte, giving 256 possible check values.
        /// </summary>
        protected static readonly int CHECK_VAL_LENGTH = 2;
        protected static string INITIAL_KEY_ALIAS = "MPK.01";
        protected static string SECRET_FILE_EXTENSION = ".dat";

        /// <summary>
        /// Gets the file where the initial, default Deployment Secret is stored.
        /// </summary>
        public static string DefaultDeploymentSecretsPath
        {
            get
            {
                return Path.Combine(DataPathResolver.VariableDataPath, "jwt", "DeploymentSecrets");
            }
        }

        /// <summary>
        /// Creates the initial deployment secret file, into the default location. For use by initial installation tooling.
        /// </summary>
        public static void CreateInitialDeploymentSecret(string passphrase)
        {
            // Writes "MPK.01.dat" under the default path.
            CreateDeploymentSecretFile(DefaultDeploymentSecretsPath, INITIAL_KEY_ALIAS + SECRET_FILE_EXTENSION, INITIAL_KEY_ALIAS, passphrase);
        }

        /// <summary>
        /// Creates a file containing a new deployment secret.
        /// </summary>
        /// <param name="secretsDirectory">The directory where the file will be located (creates if it doesn't exist)</param>
        /// <param name="fileName">Optional file name. If not provided, keyAlias + ".dat" is used.</param>
        /// <param name="keyAlias">The key alias for this deployment secret.</param>
        /// <param name="passphrase">The passphrase that will be combined with the key alias and integrity check value (KCV) in the file.</param>
        public static void CreateDeploymentSecretFile(string secretsDirectory, string fileName, string keyAlias, string passphrase)
        {
            Directory.CreateDirectory(secretsDirectory);
            // Only a null fileName falls back to the alias; an empty one is passed to Path.Combine
            // unchanged.
            var fileToWrite = Path.Combine(secretsDirectory, fileName ?? (keyAlias + SECRET_FILE_EXTENSION));
            // An existing secret file is never overwritten.
            if (File.Exists(fileToWrite))
            {
                throw new FoundationException("DeploymentSecret file already exists! " + fileToWrite);
            }
            var secretData = FormatWithKCV(keyAlias, passphrase);

            File.WriteAllText(fileToWrite, secretData);
        }

        /// <summary>
        /// Generates the text that should be present in a secrets file for a given deployment secret.
        /// This is a utility version that can be used to generate the text and provide it to a security officer for
        /// storage in a password manager.
        /// </summary>
        /// <param name="keyAlias">A text value indicating the provenance of the key (what service or process generated it)</param>
        /// <param name="passphrase">An arbitrary passphrase that must be known in order to make use of the key</param>
        public static string FormatWithKCV(string keyAlias, string passphrase)
        {
            if (passphrase == null)
            {
                throw new ArgumentNullException("passphrase");
            }
            // File content is "passphrase-alias-KCV", e.g. "pw-MPK.01-3F". The KCV covers only
            // "pw-MPK.01", without the trailing dash. A null keyAlias concatenates as empty.
            var encKeyAndAlias = passphrase + "-" + keyAlias;
            // ASCII encoding turns non-ASCII characters into '?', so the KCV is computed over
            // those substituted bytes.
            var encKeyBytes = Encoding.ASCII.GetBytes(encKeyAndAlias);
            var kcv = GenerateKCV(encKeyBytes, 0, encKeyBytes.Length);

            return encKeyAndAlias + "-" + kcv;
        }

        /// <summary>
        /// Generates a 2-hex character Integrity Check Value (KCV) (expressed as a hex string) based on the
        /// provided string.
        /// </summary>
        public static string GenerateKCV(string input)
        {
            var inputBytes = Encoding.ASCII.GetBytes(input);
            return GenerateKCV(inputBytes, 0, inputBytes.Length);
        }

        /// <summary>
        /// Generates a 2-hex character Integrity Check Value (KCV) (expressed as a hex string) based on the
        /// provided secret
        /// </summary>
        public static string GenerateKCV(byte[] secretData, int offset, int len)
        {
            try
            {
                using (var hasher = SHA256.Create())
                {
                    // BitConverter yields "3F-A2-..."; with the dashes removed, the first
                    // CHECK_VAL_LENGTH characters are the first hash byte, e.g. "3F".
                    return BitConverter.ToString(hasher.ComputeHash(secretData, offset, len))
                                        .Replace("-", "")
                                        .Substring(0, CHECK_VAL_LENGTH).ToUpper();
                }
            }
            catch (Exception ex)
            {
                throw new FoundationException("Unable to generate integrity check value.", ex);
            }
        }

        /// <summary>
        /// Validates that a given byte array follows the requirement of ending with a '-' appended by the KCV
        /// generated from the preceding data.
        /// </summary>
        /// <param name="secretInput">A byte array containing a secret and equalling the length of the secret and 3 additional characters.</param>
        public static void VerifyKCV(byte[] secretInput)
        {
            // Detect the KCV based on position of '-'
            var lastDashPosition = Array.LastIndexOf(secretInput, Convert.ToByte('-'));
            // The hash covers every byte before the last '-', matching the "passphrase-alias" text
            // that FormatWithKCV hashed, so dashes inside the passphrase or alias are harmless.
            // With no '-' at all the position is -1, the negative length makes ComputeHash throw,
            // and the caller gets the "Unable to generate" FoundationException.
            var calculatedKCV = GenerateKCV(secretInput, 0, lastDashPosition);

            // Convert received KCV to string and check against provided KCV
            var providedKCV = Encoding.ASCII.GetString(secretInput, lastDashPosition + 1, secretInput.Length - lastDashPosition - 1);

            // Validate the KCV is the same as we provided in the original key
            if (!providedKCV.Equals(calculatedKCV, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new FoundationException("Check-digit doesn't match.");
            }
        }
    }
}
