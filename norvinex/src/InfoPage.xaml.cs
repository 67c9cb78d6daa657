/*
 * Shows localized contact details. A tappable link label opens a fixed web address in the device
 * browser. A back control pops this page off the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace norvinex
{
	public partial class InfoPage : ContentPage
	{
		public InfoPage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			Title = DependencyService.Get<ILocalization>().GetTranslatedText("infoTitle");

			titleLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("infoTitle");
			addressLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("contactInfoAddress");
			// The link text is fixed and not translated; the address it opens is set in the tap
			// handler below.
			linkLabel.Text = "vendor-site.example";
			emailAndPhoneLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("contactInfoEmailAndPhone");
			backButton.Text = "← " + DependencyService.Get<ILocalization>().GetTranslatedText("back");

			var tapOpenLink = new TapGestureRecognizer();
			linkLabel.GestureRecognizers.Add(tapOpenLink);
			tapOpenLink.Tapped += (object sender, System.EventArgs e) =>
			{
				Device.OpenUri(new Uri("https://vendor-site.example"));
			};

			var tapBack = new TapGestureRecognizer();
			backButton.GestureRecognizers.Add(tapBack);
			tapBack.Tapped += async (object sender, System.EventArgs e) =>
			{
				// Pops rather than pushes, so this page is expected to have been pushed onto a
				// NavigationPage stack.
				await Navigation.PopAsync();
			};
		}
	}
}
