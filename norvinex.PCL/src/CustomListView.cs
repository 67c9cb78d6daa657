/*
 * Declares a ListView subtype that adds nothing beyond the base ListView behavior.
 */
using Xamarin.Forms;

namespace norvinex.PCL
{
    public class CustomListView : ListView

    {
        public CustomListView()
        {

        }
    }
}
