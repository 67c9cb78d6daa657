/*
 * Shows one type of the user's own boxes from App.context and opens the other pages from this
 * screen. Each time the page appears, it calls App.connectivityService.UpdateDatabase when
 * connected, lists the boxes, and then rebuilds the food-box reminder rows in App.Database. Search
 * swaps in SearchQuery results, and the scanner page built in code is popped on its first result,
 * which is handed to BoxScanned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Plugin.Connectivity;
using Plugin.Notifications;

namespace norvinex
{
	/// <summary>
	/// The main screen of one box type: the user's own boxes, search, the QR scanner that finds or
	/// adds a box, and the way to the profile, info and print pages.
	/// </summary>
	public partial class HomePage : ContentPage
	{
		/// <summary>
		/// Set once at construction; it is also the type given to a new box created from a scan
		/// here.
		/// </summary>
		readonly Box.BoxType type;

		public HomePage(Box.BoxType type)
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			this.type = type;

			// Switching type pushes a fresh HomePage, so going back and forth stacks pages instead
			// of replacing this one.
			Box.BoxType otherType = type == Box.BoxType.Food ? Box.BoxType.Storage : Box.BoxType.Food;
			Title = DependencyService.Get<ILocalization>().GetTranslatedText(type == Box.BoxType.Food ? "FoodBoxes" : "StorageBoxes");
			titleLabel.Text = Title;
			otherTypeLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText(otherType == Box.BoxType.Food ? "FoodBoxes" : "StorageBoxes");
			noBoxesLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("noBoxes");
			searchEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("searchPlaceholder");
			profileButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("userProfileTitle");
			infoButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("infoTitle");
			printButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("printTitle");

			var tapOtherType = new TapGestureRecognizer();
			otherTypeLabel.GestureRecognizers.Add(tapOtherType);
			tapOtherType.Tapped += async (sender, e) =>
			{
				await Navigation.PushAsync(new HomePage(otherType));
			};

			var tapScan = new TapGestureRecognizer();
			scanButton.GestureRecognizers.Add(tapScan);
			tapScan.Tapped += async (sender, e) =>
			{
				await Navigation.PushAsync(NewScanner());
			};
		}

		/// <summary>
		/// Online, pending changes go out and the server's boxes come in before the list is shown;
		/// then each own food box gets its reminder, whose row in App.Database gives its id, and the
		/// rows of boxes that are gone (deleted, or another user's) are cancelled and removed.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (CrossConnectivity.Current.IsConnected)
				App.connectivityService.UpdateDatabase();

			ShowBoxes(OwnBoxes());

			// Must run before the loop below, which sets isValid only on the rows of current own
			// food boxes; the last loop then removes every row that is still not valid.
			await App.Database.SetAllToExpiredAsync();
			foreach (Box box in App.context.GetAllOwnBoxes().Where(b => b.typeOfBox == Box.BoxType.Food).ToList())
			{
				// A food box without a stored row gets a new one keyed by boxID; the row is saved
				// before setNotificationForBox schedules it.
				LocalNotification notification = await App.Database.GetNotificationAsync(box.id) ?? new LocalNotification { boxID = box.id };
				notification.isValid = true;
				await App.Database.SaveNotificationAsync(notification);
				LocalNotificationsHelper.setNotificationForBox(box, notification);
			}
			foreach (LocalNotification notification in (await App.Database.GetNotificationsAsync()).Where(n => !n.isValid))
			{
				// The scheduled reminder is cancelled before its row is deleted, because the row
				// holds the ID needed to cancel it.
				await CrossNotifications.Current.Cancel(notification.ID);
				await App.Database.DeleteNotificationAsync(notification);
			}
		}

		IEnumerable<Box> OwnBoxes()
		{
			return App.context.GetAllOwnBoxes().Where(b => b.typeOfBox == type);
		}

		void ShowBoxes(IEnumerable<Box> boxes)
		{
			// ToList fixes the items once, but Any runs on the original sequence, so a deferred
			// query is evaluated twice.
			boxList.ItemsSource = boxes.ToList();
			noBoxesLabel.IsVisible = !boxes.Any();
		}

		void OnBoxTapped(object sender, ItemTappedEventArgs e)
		{
			Box box = (Box)e.Item;
			box.SetToCurrent();
			Navigation.PushAsync(new BoxPage(box.typeOfBox, box, false));
		}

		void OnSearchCompleted(object sender, EventArgs e)
		{
			// Splits on spaces only and drops empty pieces: "  red  jam " gives red and jam, and
			// null or blank text gives no words.
			List<string> words = (searchEntry.Text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			// With no words the own boxes come back; search results are not filtered by this
			// page's type.
			if (words.Count == 0)
				ShowBoxes(OwnBoxes());
			else
				ShowBoxes(new SearchQuery { terms = words }.Search());
		}

		void OnSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			// Only clearing the box resets the list; other edits wait for Completed, so no search
			// runs on each keystroke.
			if (string.IsNullOrEmpty(e.NewTextValue))
				ShowBoxes(OwnBoxes());
		}

		async void OnProfileClicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ProfilePage());
		}

		async void OnInfoClicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new InfoPage());
		}

		async void OnPrintClicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new PrintPage());
		}

		CustomScanner NewScanner()
		{
			Button back = new Button
			{
				Text = "← " + DependencyService.Get<ILocalization>().GetTranslatedText("back"),
				Style = (Style)Application.Current.Resources["redButton"],
				BackgroundColor = Color.White,
				TextColor = (Color)Application.Current.Resources["red"]
			};
			Button torch = new Button
			{
				Text = DependencyService.Get<ILocalization>().GetTranslatedText("torch"),
				Style = (Style)Application.Current.Resources["redButton"]
			};
			StackLayout overlay = new StackLayout { Margin = new Thickness(15) };
			overlay.Children.Add(new Image { Source = "scan_frame.jpg", HeightRequest = 264, WidthRequest = 264 });
			overlay.Children.Add(back);
			overlay.Children.Add(torch);

			// The handlers below capture scanner, so they are attached only after it has been
			// built around the overlay.
			CustomScanner scanner = new CustomScanner(overlay);
			NavigationPage.SetHasNavigationBar(scanner, false);
			back.Clicked += async (sender, e) => await Navigation.PopAsync();
			torch.Clicked += (sender, e) => scanner.ToggleTorch();
			// BoxScanned navigates and shows alerts, so it runs on the main thread; results can
			// keep arriving, and the boxScanned flag stops them.
			scanner.OnScanResult += (result) => Device.BeginInvokeOnMainThread(() => BoxScanned(scanner, result.Text));
			return scanner;
		}

		/// <summary>
		/// Only the first result counts. An own box or an accessible box on the server opens its
		/// info view, another user's box is refused, and any other code can become a new box.
		/// </summary>
		async void BoxScanned(CustomScanner scanner, string text)
		{
			// The flag is set before the first await, so a second result already queued returns
			// here instead of popping a second page.
			if (scanner.boxScanned)
				return;
			scanner.boxScanned = true;
			App.lastScannedBoxID = text;
			await Navigation.PopAsync();

			Box scanned = new Box { id = text };
			if (scanned.ExistsInContext())
			{
				await Navigation.PushAsync(new BoxPage(App.context.GetCurrentBox().typeOfBox, App.context.GetCurrentBox(), false));
			}
			else if (CrossConnectivity.Current.IsConnected && scanned.Exists())
			{
				// The server is asked only when connected; a box found there but not accessible
				// shows the used-QR alert and opens nothing.
				if (App.context.GetCurrentBox().IsAccessible())
					await Navigation.PushAsync(new BoxPage(App.context.GetCurrentBox().typeOfBox, App.context.GetCurrentBox(), false));
				else
					await DisplayAlert(DependencyService.Get<ILocalization>().GetTranslatedText("usedQRTitle"),
									   DependencyService.Get<ILocalization>().GetTranslatedText("usedQRMessage"),
									   DependencyService.Get<ILocalization>().GetTranslatedText("ok"));
			}
			else if (await DisplayAlert(DependencyService.Get<ILocalization>().GetTranslatedText("mainPageAlertSaveTitle"),
										DependencyService.Get<ILocalization>().GetTranslatedText("mainPageAlertSaveMessage"),
										DependencyService.Get<ILocalization>().GetTranslatedText("yes"),
										DependencyService.Get<ILocalization>().GetTranslatedText("no")))
			{
				// Yes opens BoxPage for a new Box of this page's type with the scanned text as its
				// id; no adds nothing.
				await Navigation.PushAsync(new BoxPage(type, new Box { id = text }, false));
			}
		}
	}
}
