/*
 * Declares a Button subtype whose empty constructor adds nothing to Button.
 */
using Xamarin.Forms;

namespace norvinex.PCL
{
    public class RoundedBorderButton : Button
    {
        public RoundedBorderButton()
        {
        }
    }  
}
