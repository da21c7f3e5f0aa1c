/*
 * Switches the static Strings to Spanish, checks one translated string, then switches back to the
 * neutral language and checks the English text again.
 */
namespace Manager.Tests
{
    using Manager.Globalization;
    using Xunit;

    [Collection("Strings")]
    public class GlobalizationTests
    {
        [Fact]
        public void UpdateStringsAppliesLanguageThenRestoresEnglish()
        {
            LanguageInfo.UpdateStrings("es");
            Assert.Equal("1-30 días vencido", Strings._1_30_days_overdue);

            // Restores the neutral language so the static strings are English again for tests that
            // follow.
            LanguageInfo.UpdateStrings(LanguageInfo.Neutral.Name);
            Assert.Equal("1-30 days overdue", Strings._1_30_days_overdue);
        }
    }
}
