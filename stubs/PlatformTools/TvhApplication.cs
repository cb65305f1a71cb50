// Stand-in for PlatformTools.TvhApplication, the maker's application object, which can't be had.
// It does only the Windows Forms start that Global.Main expects of it.
using System.Windows.Forms;

namespace PlatformTools
{
    /// <summary>Объект приложения</summary>
    public class TvhApplication
    {
        public TvhApplication(string name)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
