/*
 * Holds the data folder path. It defaults to a "Manager" folder under local application data, and
 * a "data" file inside that folder can replace it with a stored path. Setting Current saves the
 * new path to that file.
 */
using System.IO;

namespace ManagerServer.IO
{
    public static class Data
    {
        public static string DefaultDir;
        public static string RedirectFilePath;
        private static string current;

        static Data()
        {
            DefaultDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Manager");
            RedirectFilePath = Path.Combine(DefaultDir, "data");
            current = DefaultDir;

            if (File.Exists(RedirectFilePath))
            {
                try
                {
                    // If the file cannot be read, the error is ignored and current stays
                    // DefaultDir.
                    current = File.ReadAllText(RedirectFilePath);
                }
                catch
                {
                }
            }
        }

        public static string Current
        {
            get => current;
            set
            {
                try
                {
                    if (!Directory.Exists(DefaultDir))
                    {
                        Directory.CreateDirectory(DefaultDir);
                    }

                    // A null value is saved as empty text, because WriteAllText needs a string.
                    File.WriteAllText(RedirectFilePath, value ?? "");
                }
                catch
                {
                }

                // The in-memory value changes even when the save above failed. In that case the
                // change lasts only until the process ends.
                current = value;
            }
        }
    }
}
