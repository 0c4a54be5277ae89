// Stand-in for Windows Installer (MsiExec.exe). It installs a stand-in package (a text file of
// Name=value lines) only as far as Setup reads it back: the Add/Remove Programs entry and the
// MaintenanceKitInfor value, in the registry of LocalMachine. It removes them again by product code.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

static class MsiExec
{
    const string Uninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
    const string MaintenanceKitInfor = "SOFTWARE\\DRARIROMotion\\MaintenanceKitInfor";
    const int ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619;
    const int ERROR_UNKNOWN_PRODUCT = 1605;
    const int ERROR_INVALID_COMMAND_LINE = 1639;

    static int Main(string[] args)
    {
        if (args.Length >= 2 && string.Equals(args[0], "/i", StringComparison.OrdinalIgnoreCase))
            return Install(args[1]);
        if (args.Length >= 1 && args[0].StartsWith("/x", StringComparison.OrdinalIgnoreCase))
            return Remove(args[0].Substring(2));
        return ERROR_INVALID_COMMAND_LINE;
    }

    static int Install(string Package)
    {
        Dictionary<string, string> Properties = new Dictionary<string, string>();
        try
        {
            foreach (string Line in File.ReadAllLines(Package))
            {
                int Equal = Line.IndexOf('=');
                if (Equal > 0) Properties[Line.Substring(0, Equal).Trim()] = Line.Substring(Equal + 1).Trim();
            }
        }
        catch (IOException) { return ERROR_INSTALL_PACKAGE_OPEN_FAILED; }
        catch (UnauthorizedAccessException) { return ERROR_INSTALL_PACKAGE_OPEN_FAILED; }

        string ProductCode, ProductName, ProductVersion;
        if (!Properties.TryGetValue("ProductCode", out ProductCode) || !Properties.TryGetValue("ProductName", out ProductName)
            || !Properties.TryGetValue("ProductVersion", out ProductVersion))
            return ERROR_INSTALL_PACKAGE_OPEN_FAILED;

        using (RegistryKey Entry = Registry.LocalMachine.CreateSubKey(Uninstall + ProductCode))
        {
            Entry.SetValue("DisplayName", ProductName);
            Entry.SetValue("DisplayVersion", ProductVersion);
            Entry.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
            Entry.SetValue("UninstallString", "MsiExec.exe /X" + ProductCode);
            Entry.SetValue("NoModify", 1);
            Entry.SetValue("NoRepair", 1);
        }
        using (RegistryKey Kits = Registry.LocalMachine.CreateSubKey(MaintenanceKitInfor))
        {
            Kits.SetValue(ProductName, ProductCode);
        }
        return 0;
    }

    static int Remove(string ProductCode)
    {
        using (RegistryKey Entry = Registry.LocalMachine.OpenSubKey(Uninstall + ProductCode))
        {
            if (ProductCode.Length == 0 || Entry == null) return ERROR_UNKNOWN_PRODUCT;
        }
        Registry.LocalMachine.DeleteSubKeyTree(Uninstall + ProductCode);

        using (RegistryKey Kits = Registry.LocalMachine.OpenSubKey(MaintenanceKitInfor, true))
        {
            if (Kits == null) return 0;
            foreach (string Name in Kits.GetValueNames())
            {
                if (PointsAt(Kits.GetValue(Name), ProductCode)) Kits.DeleteValue(Name);
            }
            foreach (string Name in Kits.GetSubKeyNames())
            {
                bool Match = false;
                using (RegistryKey Kit = Kits.OpenSubKey(Name))
                {
                    foreach (string Value in Kit.GetValueNames())
                        Match |= PointsAt(Kit.GetValue(Value), ProductCode);
                }
                if (Match) Kits.DeleteSubKeyTree(Name);
            }
        }
        return 0;
    }

    static bool PointsAt(object Value, string ProductCode)
    {
        return string.Equals(Convert.ToString(Value), ProductCode, StringComparison.OrdinalIgnoreCase);
    }
}
