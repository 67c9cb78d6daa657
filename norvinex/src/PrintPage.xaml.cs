/*
 * Prints the current user's boxes. PrintMyBoxes copies them into a list, renders a
 * ListPrintTemplate with that list and the user into HTML, loads the HTML into a WebView created
 * in code, and passes the WebView to the platform IPrintService. The back label pops this page.
 * GetUsers fetches up to ten documents from the users index.
 */
using System;
using Xamarin.Forms;
using Nest;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace norvinex
{
	public partial class PrintPage : ContentPage
	{
		public PrintPage ()
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar (this, false); // when navigating pop out the login navigation bar

			this.Title = DependencyService.Get<ILocalization>().GetTranslatedText("printTitle");
			descriptionLabel.Text = DependencyService.Get<ILocalization> ().GetTranslatedText ("printPageDescriptionLabel");

			backButton.Text = "← " + DependencyService.Get<ILocalization> ().GetTranslatedText ("back");

			var openBackPage = new TapGestureRecognizer();
			// A tap recognizer is attached to the back label so it acts as a button.
			backButton.GestureRecognizers.Add(openBackPage);
			openBackPage.Tapped += async (sender, e) => {
				
				await Navigation.PopAsync();
			};
		}

		void PrintMyBoxes (object sender, EventArgs e)
		{
			User user = App.context.GetCurrentUser ();

			List<Box> myListOfBoxes = new List<Box> ();

			// The template's model takes a List, so the ObservableCollection is copied item by
			// item.
			ObservableCollection<Box> boxes = user.GetBoxes ();

			foreach (var box in boxes)
				myListOfBoxes.Add (box);

			Templates.ListPrintTemplate content =
				new Templates.ListPrintTemplate () {
				Model = new PrintingModel () {
					user = user,
					boxes = myListOfBoxes
				}
			};

			string html = content.GenerateString ();

			var htmlSource = new HtmlWebViewSource ();
			htmlSource.Html = html;

			// The WebView is not placed on the page; the print service gets it with only its HTML
			// source set.
			WebView webViewToPrint = new WebView ();
			webViewToPrint.Source = htmlSource;

			IPrintService printService = DependencyService.Get<IPrintService>();
			printService.Print (webViewToPrint);
		}

		public List<User> GetUsers()
		{
			List<User> response = new List<User>();

			var searchResponse = Constants.client.Search <User>(s => s
			                                                    .Index(Constants.usersIndex)
			                                                    .From(0).Size(10)
			                                                    .Query(q => q
			       .MatchAll()));
			// An invalid response gives an empty list, and Size(10) caps the result at ten users.
			if (searchResponse.IsValid) {
				foreach (var item in searchResponse.Hits) {
					response.Add (item.Source);
				}
			}

			return response;
		}
	}
}
