/*
 * Switches the input language to Farsi and then to English, and prints each call's result beside
 * the culture name and LCID that InputLanguage then reports as active.
 */
using System;
using System.Windows.Forms;
using SolriTec.LanguageManager;

class Program
{
    static void Main()
    {
        Console.WriteLine("ChangeLanguageToFarsi: " + LanguageActions.ChangeLanguageToFarsi()
            + ", active input language: " + Active());
        Console.WriteLine("ChangeLanguageToEnglish: " + LanguageActions.ChangeLanguageToEnglish()
            + ", active input language: " + Active());
    }

    static string Active()
    {
        var culture = InputLanguage.CurrentInputLanguage.Culture;
        return culture.DisplayName + " (LCID " + culture.LCID + ")";
    }
}
