/*
 * Sign-up form whose per-field error labels are shown by validation and hidden again as the
 * matching entry changes. OnSignUpButtonClicked runs AreDetailsValid, which also checks the users
 * index for a duplicate email, and pushes a TermsPage that is given this page. OnAppearing creates
 * the account only when termsAccepted is true: it saves a User with hashed passwords, replaces the
 * stored credentials and opens HomePage. AddNewUser and IndexUser are a separate path that indexes
 * the user directly and returns to a LoginPage inserted at the root.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nest;
using Elasticsearch.Net;
using System.Net.Mail;
using norvinex.PCL;
using System.Linq;

namespace norvinex 
{
	public partial class SignUpPage : ContentPage
	{
		/// <summary>
		/// IndexUser uses this as the document id, so AddNewUser must assign it first.
		/// </summary>
		string newId = null;

		/// <summary>
		/// Public so that code outside this page can set it; OnAppearing reads it.
		/// </summary>
		public bool termsAccepted = false;

		public SignUpPage ()
		{			
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar (this, false); // when navigating pop out the login navigation bar

			nameEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("name");
			emailEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("email");
			passwordEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("password");
			repeatPasswordEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("repeatPassword");

			validateName.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validateName");
			validateEmail.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validateEmail");
			validatePassword.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validatePassword");
			validateRepeatPassword.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validateRepeatPassword");
			openProfile.Text = DependencyService.Get<ILocalization>().GetTranslatedText("openProfile");
			existingProfileButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("existingProfile");

		}
		async void OnBackButtonClicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		protected override void OnAppearing() {
			base.OnAppearing(); // just leave this line here, don't remove it!!

			// OnAppearing also runs on the first display, when this is false and nothing happens.
			// The flag is not cleared here, so every later appearance runs this block again with a
			// fresh id.
			if (termsAccepted) {
				// generating uuid and create a new user
				newId = Guid.NewGuid ().ToString ();
				// Both passwords are hashed with App.Hash before storing, so the User never holds
				// the typed text.
				User newUser = new User { id = newId, name = nameEntry.Text, email = emailEntry.Text, password = App.Hash(passwordEntry.Text), repeatPassword = App.Hash(repeatPasswordEntry.Text) };


				// Signup new user
				if (newUser.Save()) {
					// set new stored credentials
					ICredentialsService credentialService = DependencyService.Get<ICredentialsService> ();
					// Any earlier credentials are removed first, so only this account's email and
					// hashed password remain stored.
					if (credentialService.DoCredentialsExist ()) {
						credentialService.DeleteCredentials ();
					}
					credentialService.SaveCredentials (newUser.email, newUser.password);

					// validate the user
					newUser.IsValid ();

					// navigate to home page
					Navigation.PushAsync (new HomePage (Box.BoxType.Food));
				} else
					DisplayAlert (DependencyService.Get<ILocalization> ().GetTranslatedText ("error"), DependencyService.Get<ILocalization> ().GetTranslatedText ("signUpPageUserNotAddedText"), DependencyService.Get<ILocalization> ().GetTranslatedText ("ok"));
			}
		}

		protected async void OnSignUpButtonClicked (object sender, EventArgs e)
		{
			if (AreDetailsValid())
			{
				 // The page is handed to TermsPage so the terms step can reach this page's state.
				 await Navigation.PushAsync(new TermsPage(this));
			}
		}

		void OnTextChanged (object sender, TextChangedEventArgs e)
		{
			// The cast throws if the handler is attached to anything other than a CustomEntry.
			CustomEntry entry = (CustomEntry)sender;

			if (entry.Equals (nameEntry))
				validateName.IsVisible = false;
			else if (entry.Equals (emailEntry))
				validateEmail.IsVisible = false;
			else if (entry.Equals (passwordEntry))
				validatePassword.IsVisible = false;
			else if (entry.Equals (repeatPasswordEntry))
				validateRepeatPassword.IsVisible = false;

		}

		/// <summary>
		/// Checks run in order and return at the first failure, so each call turns on at most one
		/// label; labels shown by earlier calls stay visible until their entry changes.
		/// </summary>
		bool AreDetailsValid() {
			if (string.IsNullOrWhiteSpace(nameEntry.Text))
			{
				// Name is empty
				validateName.IsVisible = true;
				return false;
			}
			if (string.IsNullOrWhiteSpace(emailEntry.Text))
			{
				// Email is empty
				validateEmail.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validateEmail");
				validateEmail.IsVisible = true;
				return false;
			} 
			if (!IsValidEmail(emailEntry.Text))
			{
				// Email is invalid
				validateEmail.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validateEmailProper");
				validateEmail.IsVisible = true;
				return false;
			}
			// Check for uniquness
			var response = Constants.client.Search<User>(s => s
			                                             .Index(Constants.usersIndex)
			                                             .From(0).Size(10)
			                                             .Query(q => q
			       .Term(p => p.email, emailEntry.Text)));
			// Any returned document means the email is taken; Size(10) is irrelevant because one
			// hit is enough.
			if (response.Documents.Count() != 0)
			{
				// Email is not unique
				validateEmail.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validateEmailExists");
				validateEmail.IsVisible = true;
				return false;
			}

			if (string.IsNullOrWhiteSpace(passwordEntry.Text))
			{
				// Password is empty
				validatePassword.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validatePassword");
				validatePassword.IsVisible = true;
				return false;
			}

			// Rejects one or two characters, so "ab" fails and "abc" passes.
			if (passwordEntry.Text.Length <= 2)
			{
				// Password is too short
				validatePassword.Text = DependencyService.Get<ILocalization>().GetTranslatedText("validatePasswordShort");
				validatePassword.IsVisible = true;
				return false;
			}

			// Compares the typed text before hashing; a mismatch shows only the repeat-password
			// label.
			if (passwordEntry.Text != repeatPasswordEntry.Text)
			{
				// Passwords don't match
				validateRepeatPassword.IsVisible = true;
				return false;
			}

			return true;
		}

		void AddNewUser(User user)
		{
			// generating uuid and create a new user
			newId = Guid.NewGuid ().ToString ();

			User newUser = new User { id = newId,
				name = user.name,
				email = user.email,
				password = user.password,
				repeatPassword = user.repeatPassword
			};

			IndexUser (newUser);
		}

		void IndexUser (User user)
		{
			// create the user
			var createResponse = Constants.client.Index (user, p => p
			                                             .OpType(Elasticsearch.Net.OpType.Create)
			                                             .Index(Constants.usersIndex)
			                                             .Id (newId)
			                                             .Refresh (Elasticsearch.Net.Refresh.True));

			if (createResponse.IsValid)
			{
				// The LoginPage is inserted below the current root, so PopToRootAsync lands on it
				// and discards every page above it.
				var first = Navigation.NavigationStack.FirstOrDefault();
				if (first != null)
				{
					// insert a login page before the first page
					Navigation.InsertPageBefore(new LoginPage(), Navigation.NavigationStack.First());
					// pop current page to the login page
					Navigation.PopToRootAsync();
				}
			}

			else {
				// error
				Console.WriteLine (createResponse);
				// On failure the page stays open and shows the translated error text.
				messageLabel.Text = DependencyService.Get<ILocalization> ().GetTranslatedText ("signUpPageUserNotAddedText");
			}
		}

		bool IsValidEmail(string email)
		{
			try {
				var addr = new System.Net.Mail.MailAddress(email);
				// MailAddress also accepts forms such as a display name with an address in angle
				// brackets, and the equality check rejects those; parse failures throw and end in
				// the catch as false.
				return addr.Address == email;
			}
			catch {
				return false;
			}
		}

	}
}
