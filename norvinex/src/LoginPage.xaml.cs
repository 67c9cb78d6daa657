/*
 * Login screen that checks the entered email and password against the users index and, on success,
 * saves the credentials and opens the food home page. The constructor hides the navigation bar,
 * adds a hidden spinner, fills every label from the localization service and wires up the login
 * button; the sign-up and forgot-password handlers only push their pages.
 */
using System;

using System.Security.Cryptography;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using norvinex;

using norvinex.PCL;

using Plugin.Connectivity;
using Plugin.Vibrate;

namespace norvinex
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // IsRunning is set once; the click handler only toggles visibility around each login
            // attempt.
            ActivityIndicator spinner = new ActivityIndicator()
            {
                IsRunning = true,
                IsVisible = false,
                Color = Color.Black,
                WidthRequest = 100,
                HeightRequest = 100,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            container.Children.Add(spinner);

            emailEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("email");
            passwordEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("password");

            registerBtn.Text = DependencyService.Get<ILocalization>().GetTranslatedText("openProfile");
            loginBtn.Text = DependencyService.Get<ILocalization>().GetTranslatedText("login");
            forgotBtn.Text = DependencyService.Get<ILocalization>().GetTranslatedText("forgotPassword");

            loginBtn.Clicked += async (sender, e) =>
            {
                spinner.IsVisible = true;

                // Without a connection no lookup is tried; the user gets the same vibration, alert
                // and cleared password field as for wrong credentials, with a different message.
                if (CrossConnectivity.Current.IsConnected)
                {
                    if (LogIn())
                    {
                        // IsValid has already put the found user into App.context by the time this
                        // page is pushed.
                        await Navigation.PushAsync(new HomePage(Box.BoxType.Food));
                    }
                    else
                    {
                        CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(500));
                        await DisplayAlert(DependencyService.Get<ILocalization>().GetTranslatedText("wrongCredentialsAlertTitle"), DependencyService.Get<ILocalization>().GetTranslatedText("wrongCredentialsAlertMessage"), "OK");
                        passwordEntry.Text = String.Empty;
                    }
                }
                else
                {
                    CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(500));
                    await DisplayAlert(DependencyService.Get<ILocalization>().GetTranslatedText("noInternetAlertTitle"), DependencyService.Get<ILocalization>().GetTranslatedText("noInternetAlertMessage"), "OK");
                    passwordEntry.Text = String.Empty;
                }

                // Reached after each branch completes, including after navigation.
                spinner.IsVisible = false;
            };
        }

        private async void OnSignUpButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SignUpPage());
        }

        private async void ForgotPasswordButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ForgotPasswordPage());
        }

        /// <summary>
        /// Hashes the typed password with App.Hash, so the saved pair holds the email and the hash,
        /// not the plain password; an empty or null field is hashed as the salt alone.
        /// </summary>
        private bool LogIn()
        {
            User user = new User()
            {
                email = emailEntry.Text,
                password = App.Hash(passwordEntry.Text)
            };

            // Stored credentials are replaced only by ones that log in.
            bool isValid = user.IsValid();
            if (isValid)
            {
                ICredentialsService service = DependencyService.Get<ICredentialsService>();
                // Existing credentials are deleted first, so the new pair replaces the one that
                // was saved.
                if (service.DoCredentialsExist())
                {
                    service.DeleteCredentials();
                }
                service.SaveCredentials(user.email, user.password);
            }
            return isValid;
        }
    }
}
