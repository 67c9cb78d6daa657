/*
 * Runs a three-card onboarding carousel with one button that moves to the next card and, on the
 * last card, clears App.IsFirstUse and replaces the main page with a login page. The constructor
 * builds the cards with translated text, binds them to the carousel and subscribes to its
 * selection event. That handler and the button share the status index and call CheckIfLast to keep
 * the button label in step with the card.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System;

namespace norvinex
{
	public partial class OnboardingPage : ContentPage
	{
        /// <summary>
        /// Index of the card on screen, copied from the selected card's id; it starts at 0 to match
        /// the first card.
        /// </summary>
        private int status;
        private CustomCarouselView carouselView;
        private List<OnboardingCard> cards;
        private Xamarin.Forms.Button button;


        public OnboardingPage()
        {
			InitializeComponent();
            this.carouselView = OnboardingCarouselView;
            this.button = Button;

            cards = new List<OnboardingCard>
                {
                    new OnboardingCard { ImageUrl = "onboarding1.jpg", Text = DependencyService.Get<ILocalization>().GetTranslatedText("onboardingText1"), Process="process1.jpg", id=0 },
                    new OnboardingCard { ImageUrl = "onboarding2.jpg", Text = DependencyService.Get<ILocalization>().GetTranslatedText("onboardingText2"), Process="process2.jpg", id=1 },
                    new OnboardingCard { ImageUrl = "onboarding3.jpg", Text = DependencyService.Get<ILocalization>().GetTranslatedText("onboardingText3"), Process="process3.jpg", id=2 }
                };

            Button.Text = DependencyService.Get<ILocalization>().GetTranslatedText("onboardingButton1");

            // Shows the first card's process image before any selection event arrives.
            this.Process.Source = cards[0].Process;

            this.OnboardingCarouselView.ItemsSource = cards;

            this.OnboardingCarouselView.ItemSelected += (object sender, SelectedItemChangedEventArgs args) =>
            {
                var onBoardingCard = args.SelectedItem as OnboardingCard;
                // A null or non-card selection is ignored, so status and the image stay as they
                // were.
                if (onBoardingCard == null)
                {
                    return;
                }
                this.Process.Source = onBoardingCard.Process;
                this.status = onBoardingCard.id;
                CheckIfLast();
            };

            
        }

        private void OnButtonClicked(object sender, EventArgs args)
        {
            // With three cards, status 0 or 1 moves the position to 1 or 2, and status 2 leaves
            // onboarding.
            if (this.status < this.cards.Count - 1)
            {
                this.carouselView.Position = this.status + 1;
                CheckIfLast();
            } else
            {
                App.IsFirstUse = false;
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            } 
        }

        private void CheckIfLast()
        {
            // With three cards, only status 2 gets the second label.
            if (this.status == this.cards.Count - 1)
            {
                this.button.Text = DependencyService.Get<ILocalization>().GetTranslatedText("onboardingButton2");
            } else
            {
                this.button.Text = DependencyService.Get<ILocalization>().GetTranslatedText("onboardingButton1");
            }
        }
	}

    public class OnboardingCard
    {
        public string ImageUrl { get; set; }
        public string Text { get; set; }
        public string Process { get; set; }

        /// <summary>
        /// Must equal the card's index in the list, because it becomes status and then the carousel
        /// position.
        /// </summary>
        public int id { get; set; }
    }
    public class CustomCarouselView : CarouselView
    {
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public CustomCarouselView()
        {
            // Re-raises the change with the current item and position.
            CurrentItemChanged += (sender, e) => ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(e.CurrentItem, Position));
        }
    }
}
