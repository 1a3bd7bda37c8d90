/*
 * Switches the Windows Forms keyboard input language to Farsi or English, and reports whether the
 * switch took effect. Each method sets the input language from a culture, then reads back the
 * active layout's culture ID to confirm it.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace SolriTec.LanguageManager
{
    public class LanguageActions
    {
        public static bool ChangeLanguageToFarsi()
        {
            CultureInfo farsiCultureInfo = new CultureInfo(1065);
            InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(farsiCultureInfo);
            // The active layout's culture is read back rather than assuming that the assignment
            // succeeded.
            if (InputLanguage.CurrentInputLanguage.Culture.LCID.Equals(1065))
                return true;
            else
            {
                // If culture 1065 did not become active, fall back to the neutral Farsi culture
                // 41; false means neither is active.
                CultureInfo neutralFarsiCultureInfo = new CultureInfo(41);
                InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(neutralFarsiCultureInfo);
                if (InputLanguage.CurrentInputLanguage.Culture.LCID.Equals(41))
                    return true;
                return false;
            }
        }
        public static bool ChangeLanguageToEnglish()
        {
            CultureInfo englishCultureInfo = new CultureInfo(1033);
            InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(englishCultureInfo);
            // Unlike the Farsi method, this has no fallback culture, so only an exact match on
            // 1033 returns true.
            if(InputLanguage.CurrentInputLanguage.Culture.LCID.Equals(1033))
                return true;
            else
                return false;
        }
    }
}
