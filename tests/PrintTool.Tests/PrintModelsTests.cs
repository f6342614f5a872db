/*
 * Exercises login, saved settings and print upload end to end against a local Python server that
 * writes each uploaded file and its fields into a temporary storage folder. Each test gets a fresh
 * server, registry key and folder from the constructor, and Dispose removes them afterwards. Login
 * runs the group-id and group-policy calls in the order a real session does, and SpoolFile points
 * the shared RestAPI singleton at a generated file. Tests read callback results right after each
 * call returns, so they rely on the model callbacks having run by then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using PrintTool.Models;
using PrintTool.Utilities;
using PrintTool.ViewModels;
using Tests.Shared;
using Xunit;

namespace PrintTool.Tests
{
    /// <summary>
    /// Login and upload through the models, as MainViewVHP and MainViewModel call them, against the NPS stand-in.
    /// </summary>
    public class PrintModelsTests : IDisposable
    {
        private const string SubKey = "Software\\DRAVONOR\\PrintTool";
        /// <summary>
        /// A unique folder per test instance keeps stored uploads from one test out of another
        /// test's assertions.
        /// </summary>
        private readonly string storage = Path.Combine(Path.GetTempPath(), "nps-" + Guid.NewGuid().ToString("N"));
        private readonly PythonStub server;
        private readonly MainModel main;

        public PrintModelsTests()
        {
            // Each path is wrapped in quotes so that a temp or repository path containing spaces
            // reaches the script as one argument.
            server = new PythonStub("nps_server.py", "\"" + Path.Combine(PythonStub.RepoRoot, "stubs", "nps_data.json") + "\"", "\"" + storage + "\"");
            using (var key = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                // The models find the server through this registry key, so it must be written
                // before MainModel is created.
                key.SetValue("HostName", "127.0.0.1:" + server.Port);
                key.SetValue("Protocols", "http");
            }
            main = new MainModel();
            main.PrintSettingModel.UserID = "alice";
            main.PrintSettingModel.Password = "alice-pw";
            // The singleton's cancel flag outlives a single test. Clearing it here means every
            // test starts uncancelled, whatever order the tests run in.
            RestAPINPS.Instance.IsCanceled = false;
        }

        public void Dispose()
        {
            server.Dispose();
            // With false, no error is raised when the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(SubKey, false);
            if (Directory.Exists(storage)) Directory.Delete(storage, true);
        }

        private GroupPolicyModel Login()
        {
            string groupId = null;
            main.PrintSettingModel.GetGroupId((result, status, res) =>
            {
                Assert.Equal(PrintSettingModel.GetGroupIdResult.OK, result);
                Assert.Equal(HttpStatusCode.OK, status);
                // groupId is read by the assertion after the policy call, which ties the policy to
                // the group returned here.
                groupId = res.ResultBody.GroupId;
            });
            var policy = new GroupPolicyModel();
            main.PrintSettingModel.GetGroupPolicy((result, status, res) =>
            {
                Assert.Equal(HttpStatusCode.OK, status);
                policy.Copy(res);
            });
            Assert.Equal(groupId, policy.GroupId);
            return policy;
        }

        private string SpoolFile(int size)
        {
            Directory.CreateDirectory(storage);
            var path = Path.Combine(storage, "spool.tmp");
            // Byte i is i*7 truncated to a byte, so the content is not uniform and a stored copy
            // with misplaced blocks would fail the byte comparison.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
            RestAPI.Instance.PrintFile = path;
            // The title becomes the stored file name, so later checks look for report.xps and
            // report.xps.json in storage.
            RestAPI.Instance.PrintTitle = "report.xps";
            return path;
        }

        [Fact]
        public void LoginGetsGroupAndItsPolicy()
        {
            var policy = Login();

            Assert.Equal("group-1", policy.GroupId);
            Assert.Equal("10", policy.PrintableCount);
            Assert.Equal(new[] { "0", "1", "2" }, policy.AllowedColorModeSettingList);
        }

        [Fact]
        public void SavedChoicesAndPasscodeSurviveTwoRestarts()
        {
            var saved = main.InitializeSettingModel;
            // Each remember flag is paired with the value it controls on the next line. The test
            // expects both the flags and the values to survive the reloads.
            saved.IsSavePasscord = saved.IsSavePasscordRadio = saved.IsSavePrintableCountRadio = saved.IsSaveMargin = saved.IsSaveMailAddressRadio = true;
            saved.ReqAuthModel.Passcord = "1357";
            saved.ReqAuthModel.PasscordRadio = saved.ReqAuthModel.PrintableCountRadio = saved.ReqAuthModel.Margin = saved.ReqAuthModel.MailAddressRadio = true;
            saved.SaveSetting();

            // The next run saves its settings again before the user changes anything.
            new InitializeSettingModel().SaveSetting();
            // This third instance only reads, so the assertions show that the second instance's
            // unchanged save wrote back what it had loaded.
            var loaded = new InitializeSettingModel().ReqAuthModel;

            Assert.Equal("1357", loaded.Passcord);
            Assert.True(loaded.PasscordRadio);
            Assert.True(loaded.PrintableCountRadio);
            Assert.True(loaded.Margin);
            Assert.True(loaded.MailAddressRadio);
        }

        [Fact]
        public void UploadStoresFileWithSettingsThenPrintInfoArrives()
        {
            Login();
            var spool = SpoolFile(50000);
            var settings = main.PrintSettingModel;
            settings.PaperSize = "4";
            settings.ColorMode = "白黒";
            settings.BothSides = "長辺とじ";
            settings.CharType = "1";
            settings.Margin = true;
            settings.IsUsePin = true;
            settings.Passcord = "2468";
            settings.IsUseMail = true;
            settings.MailAddress = "alice@mail.example";
            // keepNumberOfDays is sent as the number of days from today to this date, so three
            // days ahead yields "3".
            settings.KeepNumOfDays = DateTime.Today.AddDays(3);
            settings.IsUsePrintableCount = true;
            settings.PrintableCount = "5";
            var upload = new UploadModel(main.InitializeSettingModel, settings);
            var progress = new List<long>();
            upload.ProgressChanged += (s, e) => progress.Add(upload.TransferedSize);

            UploadModel.PrintResult printed = UploadModel.PrintResult.Error;
            upload.Print((result, status, _) => { printed = result; Assert.Equal(HttpStatusCode.OK, status); });

            Assert.Equal(UploadModel.PrintResult.OK, printed);
            // 50000 bytes are sent in 20480-byte blocks: two full blocks reach 40960, and the last
            // 9040 bytes bring the total to 50000. Progress is raised once per block.
            Assert.Equal(new long[] { 20480, 40960, 50000 }, progress);
            Assert.Equal(File.ReadAllBytes(spool), File.ReadAllBytes(Path.Combine(storage, "report.xps")));
            var fields = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(storage, "report.xps.json")));
            Assert.Equal("report.xps", fields["fileName"]);
            // The test expects the displayed settings to be sent as codes: PaperSize "4" goes out
            // as "5", and the colour and duplex texts both go out as "2".
            Assert.Equal("5", fields["paperSize"]);
            Assert.Equal("2", fields["colorMode"]);
            Assert.Equal("2", fields["bothSides"]);
            Assert.Equal("1", fields["charType"]);
            Assert.Equal("1", fields["margin"]);
            Assert.Equal("2468", fields["secretNumber"]);
            Assert.Equal("1", fields["sendMail"]);
            Assert.Equal("alice@mail.example", fields["mailAddress"]);
            Assert.Equal("3", fields["keepNumberOfDays"]);
            Assert.Equal("5", fields["printableCount"]);

            // The first status answers while the file is processed, without a print ID.
            var printIds = new List<string>();
            // Each call returns one status from the server, so two calls are needed to see it move
            // from processing to finished.
            for (var i = 0; i < 2; i++)
            {
                upload.GetPrintInfo((result, status, res) => printIds.Add(res.ResultBody.PrintID));
            }
            Assert.True(string.IsNullOrEmpty(printIds[0]));
            Assert.Matches("^[0-9]{8}$", printIds[1]);
        }

        [Fact]
        public void UploadWithoutPinMailOrLimitSendsDefaults()
        {
            Login();
            SpoolFile(100);
            var settings = main.PrintSettingModel;
            settings.IsUsePin = false;
            // A passcode and a count are filled in on purpose, to show that the off switches, not
            // empty values, decide what is sent.
            settings.Passcord = "2468";
            settings.IsUseMail = false;
            settings.IsUsePrintableCount = false;
            settings.PrintableCount = "5";
            settings.KeepNumOfDays = DateTime.Today.AddDays(1);

            new UploadModel(main.InitializeSettingModel, settings).Print((result, status, _) => Assert.Equal(UploadModel.PrintResult.OK, result));

            var fields = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(storage, "report.xps.json")));
            Assert.Equal("", fields["secretNumber"]);
            Assert.Equal("0", fields["sendMail"]);
            // With mail turned off, the address field still carries a fixed placeholder address
            // instead of the user's one.
            Assert.Equal("dummy_driver@mailhost.example", fields["mailAddress"]);
            // The printable-count field is left out entirely rather than sent empty.
            Assert.False(fields.ContainsKey("printableCount"));
        }

        [Fact]
        public void CancelledUploadStoresNothing()
        {
            Login();
            SpoolFile(100000);
            main.PrintSettingModel.KeepNumOfDays = DateTime.Today;
            var upload = new UploadModel(main.InitializeSettingModel, main.PrintSettingModel);
            var viewModel = new UploadViewModel(upload);
            // The user cancels once the first block is sent, as the upload dialog's cancel does.
            upload.ProgressChanged += (s, e) => viewModel.CancelCommand.Execute(null);

            UploadModel.PrintResult printed = UploadModel.PrintResult.OK;
            upload.Print((result, status, _) => printed = result);

            Assert.Equal(UploadModel.PrintResult.Cancel, printed);
            // The transferred size goes back to zero after a cancel, even though one block was
            // already sent.
            Assert.Equal(0, upload.TransferedSize);
            Assert.False(File.Exists(Path.Combine(storage, "report.xps")));
        }
    }
}
