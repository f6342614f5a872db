/*
 * End-to-end tests of DWLogUpload.exe: each test starts a Python log server through PythonStub and
 * writes daily operation logs from three days ago through today into a temp folder. It points the
 * program at them through its HKLM registry subkey, with the last upload date two days back. The
 * program runs under mono with "-f", and the tests check the stored archive, the decrypted
 * contents, the exit code and what is left in the registry and folders.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Tests.Shared;
using Xunit;

namespace DWLogUpload.Tests
{
    public class LogUploadTests : IDisposable
    {
        private const string SubKey = "Software\\DRAVONOR\\MPM3\\Log";
        private const string Serial = "SN-TEST-1";
        private readonly string root = Path.Combine(Path.GetTempPath(), "dwlogupload-" + Guid.NewGuid().ToString("N"));
        private readonly string logs;
        private readonly string work;
        private readonly string storage;
        private readonly PythonStub server;

        public LogUploadTests()
        {
            logs = Directory.CreateDirectory(Path.Combine(root, "logs")).FullName;
            storage = Directory.CreateDirectory(Path.Combine(root, "store")).FullName;
            work = Path.Combine(root, "work", "DWUpload");
            server = new PythonStub("log_server.py", "\"" + storage + "\"");
            for (var days = 3; days >= 0; days--)
            {
                File.WriteAllText(Path.Combine(logs, $"OperationLog-{Day(-days)}.log"), $"operations of {Day(-days)}\n");
            }
            using (var key = Registry.LocalMachine.CreateSubKey(SubKey))
            {
                key.SetValue("LogFolderPath", logs);
                key.SetValue("WorkFolderPath", work);
                key.SetValue("SerialNumber", Serial);
                key.SetValue("ServerUrl", server.Url);
                // Stored as a DWORD holding the eight-digit yyyyMMdd number, whose numeric order
                // matches date order.
                key.SetValue("lastuploaddate", int.Parse(Day(-2)), RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            server.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(SubKey, false);
            Directory.Delete(root, true);
        }

        private static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        /// <summary>Runs DWLogUpload.exe as the scheduler does, in a process of its own (it takes a named mutex).</summary>
        private static int RunMain(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DWLogUpload.exe");
            // Arguments are joined with spaces and not quoted, so none may contain a space.
            using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {string.Join(" ", args)}") { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(60000));
                // Casting to sbyte turns an exit code read as 255 into -1 and leaves -1 as -1.
                return (sbyte)process.ExitCode;
            }
        }

        private static object Reg(string name) => Registry.LocalMachine.OpenSubKey(SubKey).GetValue(name);

        private static string Decrypt(byte[] data)
        {
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                // The key is the SHA-256 of the serial number (32 bytes, so AES-256); each entry
                // holds a 16-byte IV followed by the ciphertext, decrypted with the Aes defaults,
                // CBC with PKCS7 padding.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Serial));
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }

        [Fact]
        public void ManualUploadSendsEncryptedLogsOfPendingDays()
        {
            Assert.Equal(0, RunMain("-f"));

            var zip = Path.Combine(storage, Serial, Day(-1) + ".zip");
            using (var archive = ZipFile.OpenRead(zip))
            {
                var entries = archive.Entries.OrderBy(e => e.Name).ToList();
                // Only the last-uploaded day and yesterday are sent: the log from three days ago
                // predates lastuploaddate, today's log is left out, and the archive is named after
                // yesterday.
                Assert.Equal(new[] { $"OperationLog-{Day(-2)}.log", $"OperationLog-{Day(-1)}.log" }, entries.Select(e => e.Name));
                foreach (var entry in entries)
                {
                    byte[] data;
                    using (var stream = new MemoryStream())
                    {
                        entry.Open().CopyTo(stream);
                        data = stream.ToArray();
                    }
                    // The stored bytes must differ from the source yet decrypt back to its exact
                    // text.
                    Assert.NotEqual(File.ReadAllBytes(Path.Combine(logs, entry.Name)), data);
                    Assert.Equal(File.ReadAllText(Path.Combine(logs, entry.Name)), Decrypt(data));
                }
            }
            // After a successful run lastuploaddate moves to today, an AuthKey is saved, the work
            // folder is removed and the source log is untouched.
            Assert.Equal(int.Parse(Day(0)), Reg("lastuploaddate"));
            Assert.False(string.IsNullOrEmpty((string)Reg("AuthKey")));
            Assert.False(Directory.Exists(work));
            Assert.Equal($"operations of {Day(-2)}\n", File.ReadAllText(Path.Combine(logs, $"OperationLog-{Day(-2)}.log")));
        }

        [Fact]
        public void RefusedKeyLeadsToNewRegistration()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SubKey))
            {
                key.SetValue("AuthKey", "not-issued");
                key.SetValue("Next", "not-issued");
            }

            Assert.Equal(0, RunMain("-f"));

            // A key the server did not issue must be replaced by a new registration, and the
            // upload must still complete.
            Assert.NotEqual("not-issued", Reg("AuthKey"));
            Assert.True(File.Exists(Path.Combine(storage, Serial, Day(-1) + ".zip")));
        }

        [Fact]
        public void NothingToUploadEndsWithMinusOne()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SubKey))
            {
                key.SetValue("lastuploaddate", int.Parse(Day(0)), RegistryValueKind.DWord);
            }

            // With lastuploaddate already today nothing is pending: the exit code is -1, nothing
            // is stored and the date is unchanged.
            Assert.Equal(-1, RunMain("-f"));

            Assert.Empty(Directory.GetFileSystemEntries(storage));
            Assert.Equal(int.Parse(Day(0)), Reg("lastuploaddate"));
        }
    }
}
