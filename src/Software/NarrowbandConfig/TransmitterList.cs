/*
 * Minimal ITransmitterList that only stores a caption and items: new items are dummies whose
 * Changed does nothing, and Modified and Cleared are empty, so the extension methods can load,
 * copy or merge into it without raising any notifications.
 */
using System.Collections.Generic;
using PlatformTools;
namespace Obbelix.Software.NarrowbandConfig
{
    sealed class TransmitterList : ITransmitterList
    {
        sealed class DummyTransmitterItem : TransmitterItem
        {
            public DummyTransmitterItem(uint address) :
                base(address)
            {

            }

            public override void Changed()
            {

            }
        }

        string caption;
        public TransmitterList()
        {
            Caption = "Список";
            Items = new List<TransmitterItem>();
        }

        #region ITransmitterList Members

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                // A null caption is stored as empty, so Caption never returns null.
                caption = value ?? string.Empty;
            }
        }

        public List<TransmitterItem> Items { get; private set; }

        TransmitterItem ITransmitterList.NewItem(uint address)
        {
            return new DummyTransmitterItem(address);
        }

        void ITransmitterList.Modified()
        {

        }

        public void Cleared()
        {

        }

        #endregion
    }
}
