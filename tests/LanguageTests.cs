using System.Windows.Forms;
using SolriTec.LanguageManager;
using Xunit;

namespace Tests
{
    public class LanguageTests
    {
        // Under Mono the host's installed input languages decide whether a switch can happen.
        [Fact]
        public void ReportsOnlyASwitchThatHappened()
        {
            bool farsi = LanguageActions.ChangeLanguageToFarsi();
            int active = InputLanguage.CurrentInputLanguage.Culture.LCID;
            Assert.Equal(farsi, active == 1065 || active == 41);

            bool english = LanguageActions.ChangeLanguageToEnglish();
            Assert.Equal(english, InputLanguage.CurrentInputLanguage.Culture.LCID == 1033);
        }
    }
}
