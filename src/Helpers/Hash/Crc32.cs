using System;
using System.Collections.Generic;

namespace Obbelix.Helpers.Hash {

    /// <summary>
    /// Расчет циклического избыточного кода.
    /// </summary>
    public static class Crc32 {

        /// <summary>
        /// Вычисляет crc32 согласно полиному от младшего к старшему.
        /// </summary>
        /// <param name="init">Стартовое значение.</param>
        /// <param name="polynom">Значение полинома.</param>
        /// <param name="data">Данные.</param>
        /// <param name="size">Размер блока в байтах.</param>
        /// <param name="offset">Смещение вначале данных.</param>
        /// <returns>Код циклической избыточности.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Ожидался ненулевой полином.</exception>
        public static UInt32 CommonLSB(UInt32 init, UInt32 polynom, IList<Byte> data, Int32 size, Int32 offset = 0) {
            // Zero size returns init unchanged. Indexes offset through offset + size - 1 must
            // exist in data.
            if (size < 0) {
                throw new ArgumentOutOfRangeException(nameof(size));
            }
            if (polynom == 0) {
                throw new ArgumentOutOfRangeException(nameof(polynom));
            }
            // Reflected (LSB-first) form: the polynomial must be given bit-reversed. No final XOR
            // is applied, so any complementing is left to the caller.
            while (size-- > 0) {
                init ^= data[offset];
                for (Int32 bit = 0; bit < 8; bit++) {
                    init = (init & 0x1) > 0 ? (init >> 1) ^ polynom : init >> 1;
                }
                offset++;
            }
            return init;
        }

        /// <summary>
        /// Вычисляет код по полиному от старшего к младшему.
        /// </summary>
        /// <param name="init">Init.</param>
        /// <param name="polynom">Polynom.</param>
        /// <param name="data">Data.</param>
        /// <param name="size">Size.</param>
        /// <param name="offset">Offset.</param>
        public static UInt32 CommonMSB(UInt32 init, UInt32 polynom, IList<Byte> data, Int32 size, Int32 offset = 0) {
            if (size < 0) {
                throw new ArgumentOutOfRangeException(nameof(size));
            }
            if (polynom == 0) {
                throw new ArgumentOutOfRangeException(nameof(polynom));
            }
            while (size-- > 0) {
                // The byte enters bits 8-15 and only bit 15 is tested, so this is a 16-bit
                // register. Bits above 15 are never cleared; with a polynomial up to 0xFFFF, only
                // the low 16 bits of the result hold the code.
                init ^= (UInt32)data[offset] << 8;
                for (Int32 bit = 0; bit < 8; bit++) {
                    init = (init & 0x8000) > 0 ? (init << 1) ^ polynom : init << 1;
                }
                offset++;
            }
            return init;
        }

        /// <summary>
        /// Вычисляет crc32 с начальным значением 0xFFFFFFFF и полиномом 0xEDB88320.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="size">Size.</param>
        /// <param name="offset">Offset.</param>
        public  static UInt32 Pulsar(IList<Byte> data, Int32 size, Int32 offset = 0) {
            // With no final inversion, this is the bitwise NOT of standard CRC-32. For ASCII
            // "123456789" it gives 0x340BC6D9 instead of 0xCBF43926, and for empty data it gives
            // 0xFFFFFFFF.
            return CommonLSB(UInt32.MaxValue, 0xEDB88320, data, size, offset);
        }
    }
}
