/*
 * Checks that ApplicationCheck.Main, finding no installer, deletes both the licence file and the
 * working database from the application data folder.
 */
using System;
using System.IO;
using Xunit;

// uninstall cleanup
public class ApplicationCheckTests
{
    [Fact]
    public void Main_removes_the_licence_file_and_the_working_database_when_the_installer_is_gone()
    {
        // off Windows the application data folder is $XDG_CONFIG_HOME, and the registry check answers false
        string appData = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        // Off Windows the backslashes are ordinary file-name characters, so each path names one
        // file directly in the temp folder and no subfolders have to exist before writing.
        string licKlPath = Path.Combine(appData, @"BRIRAZO\Smart_UHF_ID\Lic_kl.xml");
        string workingDbPath = Path.Combine(appData, @"BRIRAZO\Smart_UHF_ID\Working_DataBase.xml");
        File.WriteAllText(licKlPath, "<licence/>");
        File.WriteAllText(workingDbPath, "<ArrayOfObject_item/>");

        ApplicationCheck.Main();

        Assert.False(File.Exists(licKlPath));
        Assert.False(File.Exists(workingDbPath));
    }
}
