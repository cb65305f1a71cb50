using System;
using Obbelix.Helpers;
using DW = DeviceWork;

namespace Obbelix.Firmware.Formats.Dfu {

    /// <summary>
    /// Данные DFU-файла.
    /// </summary>
    public sealed class DfuData {

        /// <summary>
        /// Строка для использоания в фильтре диалога открытия-сохранения dfu-файлов.
        /// </summary>
        public const string DIALOG_FILTER = "DFU (*.dfu)|*.dfu";

        /// <summary>
        /// Версия встраеваемого ПО.
        /// </summary>
        /// <value>Версия ПО.</value>
        public DW.VersionInfo Version { get; set; }

        /// <summary>
        /// Образ устанавливаемого ПО.
        /// </summary>
        /// <value>Байты образа.</value>
        public Byte[] Payload { get; set; }
    }
}
