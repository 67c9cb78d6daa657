/*
 * Declares two BoxView subtypes with empty bodies, told apart only by type.
 */
using Xamarin.Forms;

namespace norvinex.PCL
{
    public class LeftRoundedBoxView : BoxView { }
    public class RightRoundedBoxView : BoxView { }
}
