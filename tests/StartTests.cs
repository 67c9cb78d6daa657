/*
 * Checks the first screens on a new device folder: the start log line, AppPage with a non-empty
 * title, and onboarding after back.
 */
using Xunit;

namespace norvinex.Tests
{
    public class StartTests
    {
        [Fact]
        public void A_new_device_starts_on_AppPage_with_its_texts_then_back_opens_onboarding()
        {
            string output = new Phone().Run("screen", "tap backButton");

            Assert.StartsWith("[log] New App Screen initialized", output);
            Assert.Contains("[screen] AppPage", output);
            Assert.Contains("titleLabel Label \"", output);
            // The title Label must carry text, not an empty string.
            Assert.DoesNotContain("titleLabel Label \"\"", output);
            Assert.Contains("[screen] OnboardingPage", Phone.Last(output));
        }
    }
}
