/*
 * Declares an Entry subtype that adds no members or behavior of its own.
 */
using Xamarin.Forms;

namespace norvinex.PCL
{
    public class SearchEntry : Entry
    {
        public SearchEntry()
        {
        }
    }
}
