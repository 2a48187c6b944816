// Stand-in for the maker's front-panel LCD library WdLcdDnApi (class DnLcd): a two-row display whose rows
// are written to lcd.txt in the hardware folder (env SENTINEL_HW_DIR, default /tmp/sentinel-hw) and to stdout.
using System;
using System.IO;

namespace WdLcdDnApi
{
    public class DnLcd : IDisposable
    {
        private const uint ROWS = 2;

        private readonly string[] text = { string.Empty, string.Empty };
        private bool initialized;

        public DnLcd()
        {
        }

        private static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SENTINEL_HW_DIR");
                return string.IsNullOrEmpty(dir) ? "/tmp/sentinel-hw" : dir;
            }
        }

        public bool Initialize()
        {
            Directory.CreateDirectory(Folder);
            initialized = true;
            return true;
        }

        public uint GetRows()
        {
            return ROWS;
        }

        public bool Clear()
        {
            text[0] = string.Empty;
            text[1] = string.Empty;
            return Show();
        }

        public bool SetText(int row, string str)
        {
            if (row < 0 || row >= ROWS)
                return false;
            text[row] = str ?? string.Empty;
            return Show();
        }

        private bool Show()
        {
            if (!initialized)
                return false;
            File.WriteAllLines(Path.Combine(Folder, "lcd.txt"), text);
            Console.WriteLine("LCD |{0}|", text[0]);
            Console.WriteLine("LCD |{0}|", text[1]);
            return true;
        }

        public void Dispose()
        {
            initialized = false;
        }
    }
}
