/*
 * Picks the row template for a list view by returning AndroidBackground, which falls back to
 * WhiteBackground when it is unset.
 */
using Xamarin.Forms;

namespace norvinex
{
		public class AlternateListViewDisplay : DataTemplateSelector
		{

			public int rowindex;
			public DataTemplate GrayBackground { get; set; }
			public DataTemplate WhiteBackground { get; set; }
			public DataTemplate AndroidBackground { get; set; }


			protected override DataTemplate OnSelectTemplate (object item, BindableObject container)
			{
				// The fallback is stored, so once it is set, later changes to WhiteBackground no
				// longer affect rows.
				if (this.AndroidBackground == null) {
					this.AndroidBackground = this.WhiteBackground;
				}
				return this.AndroidBackground;
			}
		}
}
