/*
 * Declares two routing effects; attaching one to an element requests the platform effect
 * registered under its group-qualified name string.
 */
using Xamarin.Forms;

namespace norvinex.PCL
{
    public class SafeAreaPadding : RoutingEffect
    {
        public SafeAreaPadding() : base ("norvinex.SafeAreaPaddingEffect"){}
    }

    public class SafeAreaPaddingBottom : RoutingEffect
    {
        public SafeAreaPaddingBottom() : base("norvinex.SafeAreaPaddingEffectBottom") { }
    }

}
