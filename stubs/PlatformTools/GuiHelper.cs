// Stand-in for PlatformTools.GuiHelper of the maker's library, which can't be had: only ShowDialog.
using System.Windows.Forms;

namespace PlatformTools
{
    /// <summary>Диалоги пользователя</summary>
    public static class GuiHelper
    {
        /// <summary>Показывает сообщение: об ошибке или предупреждение</summary>
        public static void ShowDialog(string text, bool error)
        {
            MessageBox.Show(text, Application.ProductName, MessageBoxButtons.OK, error ? MessageBoxIcon.Error : MessageBoxIcon.Warning);
        }
    }
}
