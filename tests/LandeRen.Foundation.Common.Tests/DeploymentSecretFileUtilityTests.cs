/*
 * Exercises DeploymentSecretFileUtility: creating the initial secret under the configured data
 * path, writing a named secret file, formatting and computing check values, and verifying them.
 * Tests that touch disk make their own temporary folder and delete it in finally. Together they
 * fix the file text as passphrase, hyphen, alias, hyphen, then a check value taken over the
 * passphrase and alias joined by a hyphen.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace LandeRen.Foundation.Common.Tests
{
    public class DeploymentSecretFileUtilityTests
    {
        [Fact]
        public void CreateInitialDeploymentSecretWritesVerifiableSecretUnderVariableDataPath()
        {
            var dataPath = Directory.CreateTempSubdirectory().FullName;
            // Points VariableDataPath at the temporary folder; the finally block clears it so the
            // property falls back to the common application data folder.
            Environment.SetEnvironmentVariable("LANDEREN_VARIABLE_DATA_PATH", dataPath);
            try
            {
                DeploymentSecretFileUtility.CreateInitialDeploymentSecret("passphrase");

                // The initial secret is expected under jwt/DeploymentSecrets, named by alias
                // MPK.01 plus .dat.
                var text = File.ReadAllText(Path.Combine(dataPath, "jwt", "DeploymentSecrets", "MPK.01.dat"));
                Assert.Equal("passphrase-MPK.01-" + DeploymentSecretFileUtility.GenerateKCV("passphrase-MPK.01"), text);
                DeploymentSecretFileUtility.VerifyKCV(Encoding.ASCII.GetBytes(text));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANDEREN_VARIABLE_DATA_PATH", null);
                Directory.Delete(dataPath, true);
            }
        }

        [Fact]
        public void CreateDeploymentSecretFileCreatesFolderNamesFileByAliasAndRefusesToOverwrite()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var secretsDirectory = Path.Combine(root, "secrets");
                // The secrets folder does not exist yet, so this call must create it.
                DeploymentSecretFileUtility.CreateDeploymentSecretFile(secretsDirectory, null, "KEY.02", "secret");

                var file = Path.Combine(secretsDirectory, "KEY.02.dat");
                Assert.Equal(DeploymentSecretFileUtility.FormatWithKCV("KEY.02", "secret"), File.ReadAllText(file));
                // A second write to the same alias fails even with a different passphrase.
                var ex = Assert.Throws<FoundationException>(() => DeploymentSecretFileUtility.CreateDeploymentSecretFile(secretsDirectory, null, "KEY.02", "other"));
                Assert.Contains("already exists", ex.Message);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void FormatWithKCVAppendsAliasAndKCVAndRejectsNullPassphrase()
        {
            // The check value 99 is computed over secret-MPK.01, not the passphrase alone.
            Assert.Equal("secret-MPK.01-99", DeploymentSecretFileUtility.FormatWithKCV("MPK.01", "secret"));
            Assert.Throws<ArgumentNullException>(() => DeploymentSecretFileUtility.FormatWithKCV("MPK.01", null));
        }

        [Fact]
        public void GenerateKCVIsFirstSha256ByteOfStringOrByteRange()
        {
            Assert.Equal("BA", DeploymentSecretFileUtility.GenerateKCV("abc"));
            // Offset 2 and count 3 select abc inside xxabcyy, so both calls must agree.
            Assert.Equal("BA", DeploymentSecretFileUtility.GenerateKCV(Encoding.ASCII.GetBytes("xxabcyy"), 2, 3));
            // Three bytes from offset 0 of a two-byte array run past its end and raise
            // FoundationException.
            Assert.Throws<FoundationException>(() => DeploymentSecretFileUtility.GenerateKCV(new byte[2], 0, 3));
        }

        [Fact]
        public void VerifyKCVAcceptsMatchingKCVInEitherCaseAndRejectsMismatch()
        {
            DeploymentSecretFileUtility.VerifyKCV(Encoding.ASCII.GetBytes("secret-MPK.01-99"));
            // The text after the last hyphen is compared without regard to case against the value
            // of the text before it; BB fails because abc gives BA.
            DeploymentSecretFileUtility.VerifyKCV(Encoding.ASCII.GetBytes("abc-ba"));
            Assert.Throws<FoundationException>(() => DeploymentSecretFileUtility.VerifyKCV(Encoding.ASCII.GetBytes("abc-BB")));
        }
    }
}
