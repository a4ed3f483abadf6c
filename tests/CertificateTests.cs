/*
 * Checks the certificate command-line tool against a self-signed certificate that each test builds
 * fresh. The constructor writes the certificate to disk and records its SHA-1 thumbprint. Each
 * test then runs the tool through mono and compares the exit code and results with that
 * thumbprint: the thumbprint file it writes, or what the LocalMachine "My" store holds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using X509CertificateBuilder = Mono.Security.X509.X509CertificateBuilder;
using Xunit;

namespace Talbezo.Tests
{
    public class CertificateTests
    {
        private static readonly string Dir = Path.Combine(TestEnv.Root, "cert");
        private readonly string file = Path.Combine(Dir, "test.cer");
        private readonly string thumbprint;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a new RSA key, serial
        /// number and certificate file, valid from one day back to one day ahead.
        /// </summary>
        public CertificateTests()
        {
            TestEnv.Init();
            Directory.CreateDirectory(Dir);
            var rsa = RSA.Create();
            var der = new X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(), IssuerName = "CN=talbezo-test", SubjectName = "CN=talbezo-test",
                NotBefore = DateTime.Now.AddDays(-1), NotAfter = DateTime.Now.AddDays(1), SubjectPublicKey = rsa
            }.Sign(rsa);
            File.WriteAllBytes(file, der);
            // An X.509 thumbprint is the SHA-1 hash of the DER bytes. BitConverter gives uppercase
            // hex pairs joined by dashes, such as "A1-0F-…", so removing the dashes yields the
            // 40-character form used for store lookups and for the file check.
            thumbprint = BitConverter.ToString(SHA1.Create().ComputeHash(der)).Replace("-", "");
        }

        /// <summary>Runs the tool from the command line in the test's folder and returns its exit code.</summary>
        private static int Run(string args)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnv.Bin, "Certificate.exe") + "\" " + args)
            {
                WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Standard error is redirected, so it is drained before waiting. A child that
                // filled the pipe would otherwise block, and WaitForExit would never return.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private bool InMachineStore()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false because a self-signed test certificate has no trusted chain
                // and would never be counted as valid.
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Count > 0;
            }
        }

        [Fact]
        public void WritesTheThumbprint()
        {
            Assert.Equal(0, Run("-g \"" + file + "\""));
            Assert.Equal(thumbprint, File.ReadAllText(Path.Combine(Dir, "ElneVik.tmp")));
        }

        [Fact]
        public void AddsAndRemovesTheCertificate()
        {
            try
            {
                Assert.Equal(0, Run("-r \"" + file + "\""));
                Assert.True(InMachineStore());
                Assert.Equal(0, Run("-d \"" + file + "\""));
                Assert.False(InMachineStore());
            }
            finally
            {
                // The certificate is removed whatever the assertions did, so a failed test does
                // not leave it in the machine store for later runs.
                using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(new X509Certificate2(file));
                }
            }
        }

        [Fact]
        public void MissingFileFails()
        {
            // A path that does not exist must give exit code 1, not 0.
            Assert.Equal(1, Run("-g \"" + Path.Combine(Dir, "missing.cer") + "\""));
        }
    }
}
