/*
 * Lets a user request a password reset by email. The button handler passes the entry text to
 * ResetPass, which sends a GET request to a reset service and reports whether it answered OK. On
 * success the page shows a localized confirmation and pops itself off the navigation stack. A
 * WebException from the request shows a localized failure alert and keeps the page open.
 */
using System;

using Xamarin.Forms;
using norvinex.PCL;
using Plugin.Settings;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Globalization;
using Plugin.Connectivity;
using Android.OS;

namespace norvinex
{
	public partial class ForgotPasswordPage : ContentPage
	{
		async Task<bool> ResetPass(String mail)
		{
			var lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
		    // The service base comes from the NORVINEX_RESET_SERVICE environment variable, with a
		    // built-in fallback. A null address becomes an empty escaped mail parameter, so a
		    // request is still sent.
		    string url = (Environment.GetEnvironmentVariable("NORVINEX_RESET_SERVICE") ?? "https://reset-service.example") + "/reset.php?mail=" + Uri.EscapeDataString(mail ?? "");
		    // Only these four languages get a lang parameter. For example, a de-DE culture yields
		    // "de" and appends &lang=de, while an en culture adds nothing.
		    if (lang.Equals("da") || lang.Equals("de") || lang.Equals("pl") || lang.Equals("fr"))
		    {
		        url = url + "&lang=" + lang;
		    }

		    var request = WebRequest.Create(new Uri(url));
			request.ContentType = "application/json";
			request.Method = "GET";
			// The using block disposes the response and frees its connection. The result is true
			// only for status 200.
			using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
			{
			    if (response.StatusCode == HttpStatusCode.OK)
			    {
			        return true;
			    }
			    else
			    {
			        return false;
			    }
			}
		}

		public ForgotPasswordPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			emailEntry.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("email");
			sendPasswordButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("sendPassword");
			backButton.Text = "← " + DependencyService.Get<ILocalization>().GetTranslatedText("back");
		}

		private async void OnBackButtonClicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		private async void SendPasswordButtonClicked(object sender, EventArgs e)
		{
		    string title = "";
		    string message = "";
		    string okButton = "";
			try
			{
				// Only WebException is caught below, so any other exception from the request or
				// the alerts escapes this async void handler.
				if (await ResetPass(emailEntry.Text))
				{
				    title = DependencyService.Get<ILocalization>().GetTranslatedText("loginPageResetPasswordSuccessAlertTitle");
				    message = DependencyService.Get<ILocalization>().GetTranslatedText("loginPageResetPasswordSuccessAlertMessage"); 
				    okButton = DependencyService.Get<ILocalization>().GetTranslatedText("ok"); 
					await DisplayAlert(title, message, okButton);
					await Navigation.PopAsync();
				}
			}
			catch (WebException)
			{
                title = DependencyService.Get<ILocalization>().GetTranslatedText("loginPageResetPasswordFailedAlertTitle");
                message = DependencyService.Get<ILocalization>().GetTranslatedText("loginPageResetPasswordFailedAlertMessage"); 
                okButton = DependencyService.Get<ILocalization>().GetTranslatedText("ok");
				await DisplayAlert(title, message, okButton);
			}
		}
	}
}
