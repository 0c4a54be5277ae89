using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Setup.Tests
{
    public class SetupTests
    {
        const string Patch1 = "AMPatch001 - test", Patch2 = "AMPatch002 - test";
        const string Caption = "DRARIRO Motion Platform Maintenance Tool";
        // Points of the window, from the top left of the "Software Part Number:" label
        const string Anchor = "Software Part Number:";
        const int TreeX = 49, FirstRowY = 42, RowHeight = 17, InstallX = 287, InstallY = 461;

        static void ClickRow(int Row) { Kit.Click(Anchor, TreeX, FirstRowY + Row * RowHeight); }
        static void ClickInstall() { Kit.Click(Anchor, InstallX, InstallY); }

        [Fact]
        public void Start_OpensModuleFormFromItsFolder()
        {
            using (Kit Kit = new Kit())
            {
                Kit.Start("/GUI");
                Kit.WaitFor("7.2.1234");
                Kit.WaitFor("V1.0.0.0");
            }
        }

        [Fact]
        public void Start_RefusesSevenArgumentsAndMissingModule()
        {
            using (Kit Kit = new Kit())
            {
                Kit.Run("1", "2", "3", "4", "5", "6", "7");
                Assert.Contains("InstallShell - Missing Method Exception", Kit.Answered);
                File.Delete(Path.Combine(Kit.Root, "bin", "Module.dll"));
                Kit.Run("/GUI");
                Assert.Contains("InstallShell - No Module File(s)", Kit.Answered);
            }
        }

        [Fact]
        public void OneClick_InstallsEveryFoundUpdateAndCloses()
        {
            using (Kit Kit = new Kit())
            {
                Assert.Equal(0, Kit.Run());
                Assert.Equal(new[] { Patch1, Patch2 }, Kit.Kits());
                Assert.Empty(Kit.Answered);
            }
        }

        [Fact]
        public void MainWindow_ListsInstalledKitsInBothFormsWithDetails()
        {
            string Registry = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
            const string Uninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
            const string Kits = "SOFTWARE\\DRARIROMotion\\MaintenanceKitInfor";
            foreach (string Code in new[] { "{A1}", "{B2}" })
            {
                using (RegistryKey Entry = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Uninstall + Code))
                {
                    Entry.SetValue("DisplayName", Code == "{A1}" ? "Kit A" : "kit b");
                    Entry.SetValue("DisplayVersion", "2.0.0.1");
                    Entry.SetValue("InstallDate", "20240105");
                    Entry.SetValue("UninstallString", "MsiExec.exe /X" + Code);
                }
            }
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Kits).SetValue("Kit A", "{A1}");
            // Mono's registry gives sub-key names in lower case: the sub-key form is read back only for such a name
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Kits + "\\kit b").SetValue("kit b", "{B2}");
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Kits + "\\kit b\\Description").SetValue("Fixes the motion limits", "");

            using (Module.Setup Form = new Module.Setup("/GUI"))
            {
                Form.Show();
                TreeView Tree = Field<TreeView>(Form, "MaintenanceListView");
                TreeNode Installed = Tree.Nodes[0];
                Assert.Equal("Installed History:", Installed.Text);
                Assert.Equal("kit b", Installed.Nodes[0].Text);
                Assert.Equal("Fixes the motion limits", Installed.Nodes[0].Nodes[0].Text);
                Assert.Equal("Kit A", Installed.Nodes[1].Text);

                Tree.SelectedNode = Installed.Nodes[1];
                Assert.Equal("Kit A", Field<Label>(Form, "NameValue").Text);
                Assert.Equal("2.0.0.1", Field<Label>(Form, "VersionValue").Text);
                Assert.Equal("2024/01/05", Field<Label>(Form, "DateValue").Text);
                Assert.Equal("Remove", Field<Label>(Form, "SetupLabel").Text);
                Tree.SelectedNode = Installed;
                Assert.Equal("Remove ALL", Field<Label>(Form, "SetupLabel").Text);
            }
        }

        static T Field<T>(object Form, string Name)
        {
            return (T)Form.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        [Fact]
        public void InstallButton_InstallsAndRemovesOneAndAll()
        {
            using (Kit Kit = new Kit())
            {
                var Setup = Kit.Start("/GUI");
                Kit.WaitFor("Install ALL");
                ClickRow(1);
                Kit.WaitFor("1.0.0.1");
                Kit.WaitFor("Install");
                ClickInstall();
                Kit.Wait(() => Kit.Kits().Length == 1);
                Assert.Equal(new[] { Patch1 }, Kit.Kits());

                ClickRow(1);
                Kit.WaitFor("Remove");
                ClickInstall();
                Kit.Wait(() => Kit.Kits().Length == 0);

                Kit.WaitFor("Install ALL");
                ClickInstall();
                Kit.Wait(() => Kit.Kits().Length == 2);

                ClickRow(0);
                Kit.WaitFor("Remove ALL");
                ClickInstall();
                Kit.Wait(() => Kit.AnswerMessageBox());
                Kit.Wait(() => Kit.Kits().Length == 0);
                Assert.Contains("Question", Kit.Answered);

                Kit.Click("Close", 10, 10);
                Assert.True(Setup.WaitForExit(20000));
            }
        }

        [Fact]
        public void InstallButton_AsksOnFailure()
        {
            using (Kit Kit = new Kit())
            {
                var Setup = Kit.Start("/GUI");
                Kit.WaitFor("Install ALL");
                File.AppendAllText(Path.Combine(Kit.Root, "packages", "test.msi"), "changed");
                ClickInstall();
                Kit.Click("Ignore", 5, 5);
                Kit.Wait(() => Kit.AnswerMessageBox());
                Assert.Equal(new[] { Patch2 }, Kit.Kits());
                Kit.Click("Close", 10, 10);
                Assert.True(Setup.WaitForExit(20000));
            }
        }

        [Fact]
        public void InstallSwitches_InstallOneOrAll()
        {
            using (Kit Kit = new Kit())
            {
                Kit.Run("/INSTALL", "nosuch.msi");
                Assert.Contains(Caption, Kit.Answered);
                Assert.Empty(Kit.Kits());
                Kit.Run("/INSTALL", "test.msi");
                Assert.Equal(new[] { Patch1 }, Kit.Kits());
                Kit.Run("/INSTALLALL");
                Assert.Equal(new[] { Patch1, Patch2 }, Kit.Kits());
            }
        }

        [Fact]
        public void InstallAll_LeavesOutWhatTheDiskImageExcludesOrANewerKitSupersedes()
        {
            using (Kit Kit = new Kit("6.1.100"))
            {
                Kit.Run("/INSTALLALL");
                Assert.Equal(new[] { Patch1 }, Kit.Kits());
            }
            using (Kit Kit = new Kit())
            {
                string Newer = Path.Combine(Kit.Root, "newer.msi");
                File.WriteAllText(Newer, "ProductCode={C3}\nProductName=AMPatch003 - test\nProductVersion=1.0.1.0\n");
                Kit.Install(Newer);
                Kit.Run("/INSTALLALL");
                Assert.Equal(new[] { "AMPatch003 - test" }, Kit.Kits());
            }
        }

        [Fact]
        public void RemoveSwitches_RemoveOneOrAll()
        {
            using (Kit Kit = new Kit())
            {
                Kit.Run("/INSTALLALL");
                Kit.Run("/REMOVE", "nosuch");
                Assert.Contains(Caption, Kit.Answered);
                Kit.Run("/REMOVE", Patch1);
                Assert.Equal(new[] { Patch2 }, Kit.Kits());
                Kit.Run("/REMOVEALL");
                Assert.Empty(Kit.Kits());
            }
        }

        [Fact]
        public void WrongMd5_IsLeftOutWithOneErrorAndEventLogEntry()
        {
            using (Kit Kit = new Kit())
            {
                File.AppendAllText(Path.Combine(Kit.Root, "packages", "test.msi"), "changed");
                Kit.Run("/INSTALLALL");
                Assert.Equal(new[] { Patch2 }, Kit.Kits());
                Assert.Single(Kit.Answered, Caption);
                Assert.Contains("MD5 Hash Check Error", Kit.EventLog());
                Assert.Contains("test.msi", Kit.EventLog());
            }
        }

        [Fact]
        public void Window_BackgroundDragRaisesNoErrorAndCloseCloses()
        {
            using (Kit Kit = new Kit())
            {
                var Setup = Kit.Start("/GUI");
                Kit.Click(Anchor, 9, 551);
                Assert.False(Setup.WaitForExit(2000));
                Kit.Click("Close", 10, 10);
                Assert.True(Setup.WaitForExit(20000));
                Assert.Equal(0, Setup.ExitCode);
            }
        }
    }
}
