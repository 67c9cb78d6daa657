#pragma warning disable 1591

namespace norvinex.Droid {
    
    
    public partial class Resource {
        
        public partial class Layout {
            
            // 0x7f030000 and 0x7f030001, as aapt numbers Resources/layout/tabbar.xml and toolbar.xml.
            public const int Tabbar = 2130903040;
            
            public const int Toolbar = 2130903041;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
