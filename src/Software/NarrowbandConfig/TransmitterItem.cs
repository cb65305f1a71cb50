/*
 * Describes one heard transmitter: a fixed address, model text, the address of the receiver that
 * heard it, reception details and a state flag. Subclasses supply Changed, which is called on a
 * real State change and after Assign. SaveToStream and LoadFromStream write and read the same four
 * fields in the same order. The address is not among them, so it must come from the constructor.
 */
using System;
using System.IO;

namespace Obbelix.Software.NarrowbandConfig
{
    /// <summary>Передатчик (прибор учёта), услышанный приёмником</summary>
    abstract class TransmitterItem
    {
        /// <summary>Сведения о приёме</summary>
        public sealed class ReceiveInfo
        {
            /// <summary>Уровень сигнала</summary>
            public int RSSI { get; set; }
            /// <summary>Время приёма</summary>
            public DateTime ReceiveTime { get; set; }
        }

        [Flags]
        public enum States
        {
            /// <summary>Нет в объединяемом списке</summary>
            NotInList = 1
        }

        States state;

        protected TransmitterItem(uint address)
        {
            Address = address;
            Model = string.Empty;
            Info = new ReceiveInfo();
        }

        public uint Address { get; private set; }
        /// <summary>Модель прибора</summary>
        public string Model { get; set; }
        /// <summary>Адрес приёмника, услышавшего передатчик</summary>
        public uint ReceiverAddress { get; set; }
        public ReceiveInfo Info { get; private set; }

        public States State
        {
            get
            {
                return state;
            }
            set
            {
                // A repeated value returns early, so Changed fires only when the flags really
                // differ.
                if (state == value) return;
                state = value;
                Changed();
            }
        }

        public abstract void Changed();

        /// <summary>
        /// Items match on address alone; model and reception data are ignored.
        /// </summary>
        public bool IsSame(TransmitterItem item)
        {
            return Address == item.Address;
        }

        /// <summary>
        /// Copies every field except Address and State. The values are written into this item's own
        /// Info object rather than taking the source's object.
        /// </summary>
        public void Assign(TransmitterItem source)
        {
            Model = source.Model;
            ReceiverAddress = source.ReceiverAddress;
            Info.RSSI = source.Info.RSSI;
            Info.ReceiveTime = source.Info.ReceiveTime;
            Changed();
        }

        public void SaveToStream(BinaryWriter bw)
        {
            bw.Write(Model);
            bw.Write(ReceiverAddress);
            bw.Write(Info.RSSI);
            // ReceiveTime is stored as its 64-bit ToBinary value, which FromBinary turns back into
            // the same time and kind on load.
            bw.Write(Info.ReceiveTime.ToBinary());
        }

        public void LoadFromStream(BinaryReader br)
        {
            Model = br.ReadString();
            ReceiverAddress = br.ReadUInt32();
            Info.RSSI = br.ReadInt32();
            Info.ReceiveTime = DateTime.FromBinary(br.ReadInt64());
        }
    }
}
