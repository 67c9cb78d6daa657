/*
 * Holds one Base64-encoded image and builds a Xamarin ImageSource for it on first read, caching it
 * for later reads; only source is serialized.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace norvinex
{
		public class BoxImage
		{
				public string source { get; set; }

				[JsonIgnore]
				private ImageSource _imageSource { get; set; }

				[JsonIgnore]
				public ImageSource sourceXamarin {
						get {
							// The cache is never cleared, so changing source after the first read
							// keeps the old image.
							if (_imageSource == null) {
								_imageSource = ImageSource.FromStream (() => new System.IO.MemoryStream (Convert.FromBase64String (this.source)));
							}
							return _imageSource;
						}
				}
		}
}
