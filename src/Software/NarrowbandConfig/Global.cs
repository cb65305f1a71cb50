/*
 * Holds the program entry point and shared resources: Main loads the device model catalogue before
 * building the main form, so the form can read DeviceModels, and then runs the message loop. It
 * also supplies shared status colours and message strings, and reads and writes plain text lists
 * of unsigned numbers, one per line, which the transmitter list code uses for its text file
 * format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlatformTools;
using Obbelix.Software.NarrowbandConfig.Forms;

namespace Obbelix.Software.NarrowbandConfig
{
    static class Global
    {
        public static readonly System.Drawing.Color COLOR_SUCCESS = System.Drawing.Color.FromArgb(0xB2, 0xFC, 0xB2);
        public static readonly System.Drawing.Color COLOR_WARNING = System.Drawing.Color.FromArgb(0xF9, 0xDB, 0xA0);
        public static readonly System.Drawing.Color COLOR_NOTIFY = System.Drawing.Color.FromArgb(0xA0, 0xE0, 0xF9);
        public static readonly System.Drawing.Color COLOR_FAIL = System.Drawing.Color.FromArgb(0xF9, 0xA0, 0xA0);
        public const string STRING_NO_DATA = "Нет данных";
        public const string STRING_NO_DATA_MIN = "Н/Д";
        public const string STRING_FILE_READ_ERROR = "Не удалось открыть файл для чтения!";
        public const string STRING_FILE_WRITE_ERROR = "Не удалось открыть файл для записи!";
        public const string STRING_FILE_BAD_FORMAT = "Ошибка структры файла!";

        static MarkerModel deviceModels;
        /// <summary>Модели устройств</summary>
        public static MarkerModel DeviceModels { get { return deviceModels; } }

        static MainForm form;
        public static MainForm Form { get { return form; } }

        [STAThread]
        static void Main()
        {
            TvhApplication app = new TvhApplication("");
            deviceModels = new MarkerModel();
            deviceModels.Load();
            form = new MainForm();
            System.Windows.Forms.Application.Run(form);
        }
        /// <summary>
        /// Returns null with a message in error on a read failure or on the first non-blank line
        /// that is not a uint after trimming; blank lines are skipped. Example: lines "5", "", " 7
        /// ", "x" fail with line number 4, while the first three alone give {5, 7}.
        /// </summary>
        public static uint[] LoadTextList(string fileName, out string error)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException("fileName");
            error = null;
            string[] arr = null;
            try
            {
                arr = File.ReadAllLines(fileName);
            }
            catch
            {
                error = STRING_FILE_READ_ERROR;
                return null;
            }
            List<uint> uids = new List<uint>();
            for (int i = 0; i < arr.Length; i++)
            {
                string s = arr[i].Trim();
                if (string.IsNullOrEmpty(s)) continue;
                uint k;
                if (!uint.TryParse(s, out k))
                {
                    error = string.Format("На строке {0} не корректное число!", i + 1);
                    return null;
                }
                uids.Add(k);
            }
            return uids.ToArray();
        }
        /// <summary>
        /// Writes each id in decimal on its own line, replacing any existing file; any exception,
        /// including one from enumerating ids, becomes a false result.
        /// </summary>
        public static bool SaveTextList(string fileName, IEnumerable<uint> ids)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException("fileName");
            try
            {
                File.WriteAllLines(fileName, ids.Select(i => i.ToString()));
                return true;
            }
            catch
            {

            }
            return false;
        }
    }
}
