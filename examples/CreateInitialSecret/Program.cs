using System;
using System.IO;
using System.Text;
using LandeRen.Foundation.Common;

namespace CreateInitialSecret
{
    /// <summary>
    /// Creates the initial deployment secret, as initial installation tooling does, then verifies and prints each secret file.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Takes the passphrase as the first argument.
        /// </summary>
        public static void Main(string[] args)
        {
            // A missing first argument throws before any secret is written.
            DeploymentSecretFileUtility.CreateInitialDeploymentSecret(args[0]);
            foreach (var file in Directory.GetFiles(DeploymentSecretFileUtility.DefaultDeploymentSecretsPath))
            {
                var secretData = File.ReadAllBytes(file);
                // Throws FoundationException on a KCV mismatch, so the loop stops at the first bad
                // file and later files are not printed.
                DeploymentSecretFileUtility.VerifyKCV(secretData);
                Console.WriteLine(file + ": " + Encoding.ASCII.GetString(secretData));
            }
        }
    }
}
