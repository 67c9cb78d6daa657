/*
 * Declares an Entry subtype whose empty constructor leaves it behaving exactly like Entry.
 */
using Xamarin.Forms;

namespace norvinex.PCL
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
        }
    }
}
