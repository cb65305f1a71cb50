// Stand-in for DeviceWork.VersionInfo of the maker's library, which can't be had:
// the 8 bytes of a device's firmware version, as the DFU file stores them.
using System;

namespace DeviceWork
{
    /// <summary>Версия встраиваемого ПО</summary>
    public sealed class VersionInfo
    {
        const int SIZE = 8;

        readonly byte[] data;

        VersionInfo(byte[] data)
        {
            this.data = data;
        }

        /// <summary>8 байт версии</summary>
        public byte[] ToBinary()
        {
            return (byte[])data.Clone();
        }

        /// <summary>Версия из 8 байт от offset или null, если их меньше</summary>
        public static VersionInfo Parse(byte[] data, int offset)
        {
            if (data.Length - offset < SIZE)
                return null;
            byte[] result = new byte[SIZE];
            Array.Copy(data, offset, result, 0, SIZE);
            return new VersionInfo(result);
        }
    }
}
