/*
 * Declares an Entry subtype with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace norvinex.PCL
{
    public class OnlyTextEntry : Entry
    {
        public OnlyTextEntry()
        {
        }
    }
}
