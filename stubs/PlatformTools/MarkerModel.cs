// Plain stand-in for PlatformTools.MarkerModel, the maker's catalogue of device models, which can't be had.
// Global.Main creates and loads it; nothing in this program reads it, so it holds nothing.
namespace PlatformTools
{
    /// <summary>Модели устройств</summary>
    public class MarkerModel
    {
        public void Load()
        {
        }
    }
}
