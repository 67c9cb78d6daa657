/*
 * Lets the signed-in user edit their name and password, log out, or delete the account, taking all
 * user data from App.context's current user. Saving validates the typed fields and hashes both
 * passwords with App.Hash. It then indexes the user document into the Elasticsearch users index
 * under the current id and shows a localized alert for the outcome. Logout deletes stored
 * credentials and replaces the main page with a new login NavigationPage. Deletion asks for
 * confirmation, removes each of the user's boxes, deletes the user document, and then logs out.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Nest;
using Xamarin.Auth;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using Plugin.Settings.Abstractions;


namespace norvinex
{
	public partial class ProfilePage : ContentPage
	{
		/// <summary>
		/// Connectivity is read per box at delete time, so boxes deleted while offline are only
		/// removed from the local context.
		/// </summary>
		IConnectivity connectivity = CrossConnectivity.Current;
		public ProfilePage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);



			// App.context must already hold a signed-in user when this page is built, or these
			// lines throw.
			nameEntry.Text = App.context.GetCurrentUser().name;
			mailEntry.Text = App.context.GetCurrentUser().email;

			backButton.Text = "← " + DependencyService.Get<ILocalization>().GetTranslatedText("back");
			profileTitle.Text = DependencyService.Get<ILocalization>().GetTranslatedText("userProfileTitle");

			nameEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("profilePageNameEntry");
			passwordEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("profilePagePasswordEntry");
			repeatPasswordEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("profilePageRepeatPasswordEntry");
			privacyButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("termsAndPrivacy");
			saveButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("saveChanges");
			logoutButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("profilePageLogoutBtn");
			deleteButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("profilePageDeleteBtn");

			var tapBack = new TapGestureRecognizer();
			var tapSave = new TapGestureRecognizer();
			backButton.GestureRecognizers.Add(tapBack);
			saveButton.GestureRecognizers.Add(tapSave);

			tapBack.Tapped += async (sender, e) =>
			{
				await Navigation.PopAsync();
			};
			logoutButton.Clicked += (sender, e) =>
			{
				Logout();
			};
			deleteButton.Clicked += async (sender, e) =>
			{
				await DeleteUser();
			};
			tapSave.Tapped += SaveEditInfo;
		}

		void SaveEditInfo(object sender, EventArgs e)
		{
			User modifiedUser = new User();
			// Id and email come from the current user, so anything typed into the email entry is
			// ignored on save.
			modifiedUser.id = App.context.GetCurrentUser().id;
			modifiedUser.email = App.context.GetCurrentUser().email;
			modifiedUser.name = nameEntry.Text;
			modifiedUser.password = passwordEntry.Text;
			modifiedUser.repeatPassword = repeatPasswordEntry.Text;
			if (AreDetailsValid(modifiedUser))
			{
				// Both fields are hashed so the stored repeatPassword still equals the stored
				// password.
				modifiedUser.password = App.Hash(modifiedUser.password);
				modifiedUser.repeatPassword = App.Hash(modifiedUser.repeatPassword);
				SaveEditUser(modifiedUser);
			}
		}

		/// <summary>
		/// Measures what was typed; App.Hash is applied only once the details are valid, so empty
		/// password fields change nothing.
		/// </summary>
		bool AreDetailsValid(User user)
		{
			// Example: name "Ann" with password and repeat "abc" passes because 3 > 2. Password
			// "ab" fails the length check. A whitespace-only name or password fails before the
			// length is checked.
			return
				!string.IsNullOrWhiteSpace(user.name) &&
				!string.IsNullOrWhiteSpace(user.password) &&
				user.password.Length > 2 &&
				user.password == user.repeatPassword;
		}

		public void SaveEditUser(User user)
		{
			// Index writes the whole object as the document for the current user's id, replacing
			// what was stored there; the call blocks the tap handler until the server answers.
			var indexResponse = Constants.client.Index<User>(user, p => p
					.Index(Constants.usersIndex)
					.Id(App.context.GetCurrentUser().id) // associate a specific id with this document
					.Refresh(Elasticsearch.Net.Refresh.True) // refresh the index so that it's immediately searchable
			);

			if (indexResponse.IsValid)
			{
				// DisplayAlert is not awaited, so SaveEditUser returns while the alert is still
				// open.
				var page = Navigation.NavigationStack.FirstOrDefault();

				if (page != null)
				{
					var title = DependencyService.Get<ILocalization>().GetTranslatedText("profilePageAlertTitle");
					var message = DependencyService.Get<ILocalization>().GetTranslatedText("profilePageAlertMessage");
					var confirmText = DependencyService.Get<ILocalization>().GetTranslatedText("ok");
					DisplayAlert(title, message, confirmText);
				}
			}
			else
			{
				Console.WriteLine(indexResponse);
				// Any invalid response, whatever its cause, is reported with the no-internet
				// message.
				DisplayAlert(DependencyService.Get<ILocalization>().GetTranslatedText("error"), DependencyService.Get<ILocalization>().GetTranslatedText("noInternetAlertMessage"), DependencyService.Get<ILocalization>().GetTranslatedText("ok"));
			}
		}

		public void Logout()
		{
			var credservice = DependencyService.Get<ICredentialsService>();
			// Credentials are removed first, so AppPage's back path no longer finds any and stops
			// at login.
			credservice.DeleteCredentials();

			var login = new LoginPage();
			var navigationPage = new NavigationPage(login);
			// Replacing MainPage rather than pushing discards the whole navigation stack, so back
			// cannot return to the profile.
			Xamarin.Forms.Application.Current.MainPage = navigationPage;
		}

		public async Task DeleteUser()
		{
			var deleteAlertTitle = DependencyService.Get<ILocalization>().GetTranslatedText("deleteUserAlertTitle");
			var deleteAlerMessage = DependencyService.Get<ILocalization>().GetTranslatedText("deleteUserAlertMessage");
			var confirmText = DependencyService.Get<ILocalization>().GetTranslatedText("yes");
			var cancelText = DependencyService.Get<ILocalization>().GetTranslatedText("no");

			// The continuation runs after the dialog closes and returns the yes/no choice, so
			// Logout below runs only on yes and only after the deletion code has finished.
			var confirmed = await DisplayAlert(deleteAlertTitle, deleteAlerMessage, confirmText, cancelText).ContinueWith(t =>
			{
				if (t.Result)
				{
					var user = App.context.GetCurrentUser();
					// Every box is removed from the local context; Delete is also called only
					// while connected.
					user.GetBoxes().ForEach(b =>
					{
						if (connectivity.IsConnected)
						{
							b.DeleteInContext();
							b.Delete();
						}
						else
						{
							b.DeleteInContext();
						}
					});
					// The user document is deleted whether or not each box's Delete ran, and the
					// response is not checked.
					Constants.client.Delete<User>(user.id, d => d.Index(Constants.usersIndex));
				}
				return t.Result;
			});
			if (confirmed)
				Logout();
		}
	}
}
