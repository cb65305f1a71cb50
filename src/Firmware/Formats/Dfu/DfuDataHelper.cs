/*
 * Writes and reads DfuData as a binary file: a four-byte ASCII "PDFU" tag, the format version as a
 * UInt32, the binary firmware version, a CRC of the payload, then the payload itself. SaveToFile
 * refuses data that IsValid rejects, while LoadFromFile fills the given object field by field and
 * reports the first problem as a message, with null meaning success.
 */
using System;
using System.IO;
using System.Text;
using Obbelix.Helpers.Hash;

namespace Obbelix.Firmware.Formats.Dfu {

    /// <summary>
    /// Вспомогательный класс для доступа к <see cref="DfuData"/>.
    /// </summary>
    public static class DfuDataHelper {

        /// <summary>
        /// Кодировка текста в заголовке.
        /// </summary>
        private static readonly Encoding HeaderEncoding = Encoding.ASCII;

        /// <summary>
        /// Версия формата бинарного файла.
        /// </summary>
        private const UInt32 VERSION = 1;

        /// <summary>
        /// Заголовок файла.
        /// </summary>
        private const String HEADER = "PDFU";

        /// <summary>
        /// Проверяет, что данные корректны.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <returns>Да, если данные корректны.</returns>
        public static Boolean IsValid(this DfuData data) {
            if (data == null) {
                throw new ArgumentNullException(nameof(data));
            }
            if (data.Version == null) {
                return false;
            }
            if (data.Payload == null) {
                return false;
            }
            // The payload must fill whole 16-byte blocks: 1024 bytes passes, 1000 fails (1000 % 16
            // = 8), and an empty array passes.
            return data.Payload.Length % 16 == 0;
        }

        /// <summary>
        /// Сохраняет данные в файл.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="filePath">Путь до файла.</param>
        /// <returns>Да, если файл сохранен.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Ожидались корректные данные.</exception>
        public static Boolean SaveToFile(this DfuData data, String filePath) {
            // A null data object makes IsValid throw ArgumentNullException, so that check comes
            // before the filePath check.
            if (!IsValid(data)) {
                throw new ArgumentOutOfRangeException(nameof(data));
            }
            if (filePath == null) {
                throw new ArgumentNullException(nameof(filePath));
            }
            try {
                // FileMode.Create truncates an existing file; only IOException is turned into
                // false, and other exceptions reach the caller.
                using (var bin = new FileStream(filePath, FileMode.Create)) {
                    var writer = new BinaryWriter(bin);
                    writer.Write(HeaderEncoding.GetBytes(HEADER));
                    writer.Write(VERSION);
                    writer.Write(data.Version.ToBinary());
                    var p = data.Payload;
                    // The CRC covers only the payload and is written before it. It starts from
                    // 0xFFFFFFFF, uses the reflected polynomial 0xEDB88320, and is stored without
                    // a final inversion.
                    writer.Write(Crc32.Pulsar(p, p.Length));
                    writer.Write(p);
                }
            } catch (IOException) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Загружает данные из файла.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="filePath">Путь к файлу.</param>
        /// <returns>Сообщение об ошибке или нулл.</returns>
        public static String LoadFromFile(this DfuData data, String filePath) {
            if (data == null) {
                throw new ArgumentNullException(nameof(data));
            }
            if (filePath == null) {
                throw new ArgumentNullException(nameof(filePath));
            }
            try {
                using (var bin = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                    var reader = new BinaryReader(bin);
                    // If the file is shorter than the tag, fewer bytes come back and the
                    // comparison fails.
                    if (HeaderEncoding.GetString(reader.ReadBytes(HEADER.Length)) != HEADER) {
                        return "Не корректный заголовок!";
                    }
                    // A file that ends before this field throws EndOfStreamException, which is an
                    // IOException and so yields the open-failure message.
                    if (reader.ReadUInt32() != VERSION) {
                        return "Не корректная версия файла!";
                    }
                    // Version and Payload are assigned before their checks, so on an error the
                    // object may be left partly overwritten.
                    data.Version = DeviceWork.VersionInfo.Parse(reader.ReadBytes(8), 0);
                    if (data.Version == null) {
                        return "Не корректная версия устройства!";
                    }
                    var crc = reader.ReadUInt32();
                    // The payload is everything after the fixed fields. Unlike saving, loading
                    // does not require it to be a multiple of 16 bytes.
                    var p = data.Payload = reader.ReadBytes((Int32)(bin.Length - bin.Position));
                    if (Crc32.Pulsar(p, p.Length) != crc) {
                        return "Не корректная контрольная сумма!";
                    }
                }
            } catch (IOException) {
                return "Не удалось открыть файл на чтение!";
            }
            return null;
        }
    }
}
