using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;


/// <summary>
/// Both the native Uninstall key and the 32-bit one under WOW6432Node are searched.
/// </summary>
public class ApplicationCheck
{
    // Функція для IsAppInstalledByDisplayName у реєстрі

    public static bool IsAppInstalledByDisplayName(string displayName)
    {
        // Перевіряється, чи поточна ОС є Windows
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // The 32-bit key on 64-bit Windows, then the native key (64-bit, or the only one on 32-bit Windows)
            foreach (string uninstallKeyPath in new[] { @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall" })
            // Отримуємо доступ до вказаного ключа в локальному реєстрі
            using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(uninstallKeyPath))
            {
                // A missing Uninstall key is treated as "not installed", so the working database
                // is deleted.
                if (uninstallKey != null)
                {
                    // Отримує список підключів
                    foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                    {
                        // Для перевірки
                        using (RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName))
                        {
                            if (subKey != null)
                            {
                                // Зчитуємо відображуване ім'я
                                string appDisplayName = subKey.GetValue("DisplayName") as string;

                                // Якщо назва знайдена - повертаємо TRUE
                                if (appDisplayName != null && appDisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The first subkey whose DisplayName matches wins. The
                                    // comparison ignores case and is ordinal. Subkeys with no
                                    // DisplayName, or a non-string one, are skipped.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Якщо програму не знайдено - повертаємо FALSE
        return false;
    }

   
    // Функція для видалення файлу

    public static void RemoveFile(string theFile)
    {
        // Every exception is swallowed, so a locked or protected file stays in place silently and
        // cleanup carries on to the next file.
        try
        {
            // Перевіряєм, чи існує документ за вказаним шляхом
            if (File.Exists(theFile))
            {
                // Видаляємо файл
                File.Delete(theFile);
            }
        }
        catch { }
    }

   
    // Головна функція згідно логіці

    public static void Main()
    {
        // Визначаю чи програма "UHF_TAG Instalator" встановлена або ні
        bool isProgramInstalled = IsAppInstalledByDisplayName("UHF_TAG Instalator");

        // Отримуємо шлях до спільної папки з застосуванням та команди до файлів
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // These paths sit under the current user's roaming profile, so only that user's files are
        // removed.
        string licKlPath = Path.Combine(appDataPath, @"BRIRAZO\Smart_UHF_ID\Lic_kl.xml");
        string workingDbPath = Path.Combine(appDataPath, @"BRIRAZO\Smart_UHF_ID\Working_DataBase.xml");

        // Видаляємо файл Lic_kl.xml
        RemoveFile(licKlPath);

        // Якщо програма повністю видалена - видаляємо робочу базу даних
        if (!isProgramInstalled)
        {
            // The database goes only when no uninstall entry is found. That also covers an
            // unreadable registry and non-Windows systems, where the check returns false.
            RemoveFile(workingDbPath);
        }
    }
}
