using System.Collections.Generic;

namespace Obbelix.Software.NarrowbandConfig
{
    /// <summary>Список передатчиков</summary>
    interface ITransmitterList
    {
        /// <summary>Название списка</summary>
        string Caption { get; set; }
        /// <summary>
        /// Items in list order; the form shows them in this order.
        /// </summary>
        List<TransmitterItem> Items { get; }
        /// <summary>Создаёт элемент списка с адресом address</summary>
        TransmitterItem NewItem(uint address);
        /// <summary>Список изменён</summary>
        void Modified();
        /// <summary>Список очищен</summary>
        void Cleared();
    }
}
