using Xamarin.Forms;

using norvinex;

[assembly: Dependency(typeof(Localization))]

namespace norvinex
{
    public interface ILocalization
    {
        string GetTranslatedText(string key);
    }

    /// <summary>
    /// Reads the texts of the shared library's resx, in the current UI culture.
    /// </summary>
    public class Localization : ILocalization
    {
        public string GetTranslatedText(string key)
        {
            return norvinex.PCL.ResX.Resources.ResourceManager.GetString(key, norvinex.PCL.ResX.Resources.Culture);
        }
    }
}
