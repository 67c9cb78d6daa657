/*
 * Shows localized terms text and a tap-toggled checkbox that enables or disables the openProfile
 * button. Pressing that button copies the acceptance state into the SignUpPage passed to the
 * constructor and returns to it. The back control pops the page without touching that page's
 * state.
 */
using System;

using Xamarin.Forms;
using Newtonsoft.Json;
using norvinex.PCL;
using Plugin.Settings;
using Android.OS;
using ZXing.Mobile;

namespace norvinex
{
    public partial class TermsPage : ContentPage
    {
        /// <summary>
        /// Starts false and is flipped by every checkbox tap.
        /// </summary>
        bool termsAccepted;
        public TermsPage(SignUpPage signUpPage)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            acceptText.LineHeight = 1.2;

            TermsHeadlineLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("termsAndConditions");
            TermsLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("gdpr");
            acceptText.Text = DependencyService.Get<ILocalization>().GetTranslatedText("acceptTermsText");
            openProfile.Text = DependencyService.Get<ILocalization>().GetTranslatedText("openProfile");



            // Terms and conditions acceptance checkbox
            checkbox.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // The branch reads the old value, so the image, text colour and button state
                    // are set for the new state before the flag flips below.
                    if (termsAccepted == false)
                    {
                        checkbox.Source = "checkbox_checked.jpg";
                        acceptText.TextColor = Color.Black;
                        openProfile.IsEnabled = true;
                    }
                    else
                    {
                        checkbox.Source = "checkbox_empty.jpg";
                        // Application.Current.Resources must hold a Color under the key "red",
                        // otherwise the lookup or the cast throws.
                        acceptText.TextColor = (Color)Application.Current.Resources["red"];
                        openProfile.IsEnabled = false;
                    }
                    termsAccepted = !termsAccepted;
                })
            });

            //---Back button, on page---
            var backTapGestureRecognizer = new TapGestureRecognizer();
            backButton.GestureRecognizers.Add(backTapGestureRecognizer);
            backTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                await Navigation.PopAsync();
            };

            openProfile.Clicked += async (object b, EventArgs c) =>
            {
                // Only this handler writes back to the sign-up page, so leaving through the back
                // button leaves that page's previous value unchanged.
                signUpPage.termsAccepted = termsAccepted;
                await Navigation.PopAsync();
            };

            backButton.Text = "← " + DependencyService.Get<ILocalization>().GetTranslatedText("back");
        }
    }
}
