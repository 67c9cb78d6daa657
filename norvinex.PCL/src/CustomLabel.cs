/*
 * Declares a Label subtype with an empty constructor, so it behaves like Label.
 */
using Xamarin.Forms;

namespace norvinex.PCL
{
    public class CustomLabel : Label
    {
        public CustomLabel()
        {
            
        }

    }
}
