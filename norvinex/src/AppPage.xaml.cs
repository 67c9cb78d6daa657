/*
 * Shows a localized screen that points users to a newer app. A button opens that app's store
 * listing, and a back control leads into this app. Going back leads to onboarding while the
 * persisted IsFirstUse flag is still unset. Otherwise it leads to login, with HomePage pushed over
 * it when stored credentials exist. The flag is read from the settings plugin on every access, so
 * the page never caches it.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace norvinex
{
	public partial class AppPage : ContentPage
	{
		/// <summary>
		/// A missing key reads as true, so a fresh install counts as first use until something
		/// stores false.
		/// </summary>
		public static bool IsFirstUse
		{
			get { return AppSettings.GetValueOrDefault("IsFirstUse", true); }
			set { AppSettings.AddOrUpdateValue("IsFirstUse", value); }
		}

		/// <summary>
		/// Resolved from the settings plugin on each access rather than held in a field.
		/// </summary>
		private static ISettings AppSettings
		{
			get
			{
				return Plugin.Settings.CrossSettings.Current;
			}
		}

		public AppPage(Context context)
		{
			Console.WriteLine("New App Screen initialized");

			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			// The page title and the on-screen heading use the same translation key.
			Title = DependencyService.Get<ILocalization>().GetTranslatedText("newAppTitle");

			titleLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("newAppTitle");
			textLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("newAppText");
			subtextLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("newAppSubtext");
			downloadNewApp.Text = DependencyService.Get<ILocalization>().GetTranslatedText("downloadNewApp");
			backButton.Text = "← " + DependencyService.Get<ILocalization>().GetTranslatedText("back");



			var tapBack = new TapGestureRecognizer();
			backButton.GestureRecognizers.Add(tapBack);
			tapBack.Tapped += async (object sender, System.EventArgs e) =>
			{
				Console.WriteLine("Going back to app");
				Console.WriteLine("Is first use: " + IsFirstUse);
				if (IsFirstUse)
				{
					Console.WriteLine("First use is true, going to onboarding..");
					// Onboarding is pushed onto the existing stack, so this page stays underneath
					// it.
					await Navigation.PushAsync(new OnboardingPage());
				}
				else
				{
					try {
						// LoginPage goes on first so that any HomePage pushed below lands on top
						// of it, and back from home returns to login.
						await Navigation.PushAsync(new LoginPage());
	                    var credservice = DependencyService.Get<ICredentialsService>();
	                    // Only stored credentials lead home (logout deletes them): straight away with a
	                    // session that OnStart loaded, which is why App.context is read here and not
	                    // when this page was made; else once the node accepts them.
	                    if (credservice.DoCredentialsExist())
	                    {
	                        if (App.context != null)
	                            await Navigation.PushAsync(new HomePage(Box.BoxType.Food));
	                        else
	                        {
	                            // Without a loaded context, the stored credentials are packed into
	                            // a User and checked before home is shown.
	                            var newUser = new User();
	                            newUser.email = credservice.UserName;
	                            newUser.password = credservice.Password;
	                            // When IsValid returns false nothing more is pushed, so the login
	                            // page just pushed stays on top.
	                            if (newUser.IsValid())
	                                await Navigation.PushAsync(new HomePage(Box.BoxType.Food));
	                        }
	                    }
					} catch
					{
						// Login is pushed only if the first push did not get there.
						if (!(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] is LoginPage))
							await Navigation.PushAsync(new LoginPage());
					}

				}
			};

			downloadNewApp.Clicked += (object sender, System.EventArgs e) =>
			{
                // Hands the store address to the platform's URI handler, which opens it outside
                // the app.
                Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.bravitec.boxpointer2"));
			};
		}
	}
}
