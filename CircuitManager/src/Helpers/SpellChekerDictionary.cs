/*
 * Builds one shared pt-BR Hunspell spell checker on a worker thread and attaches it to rich edit
 * controls. SetSpellChecker uses the checker that LoadOpenOfficeDictionariesAsync creates, so the
 * load must finish first.
 */
using DevExpress.XtraRichEdit;
using DevExpress.XtraSpellChecker;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace CircuitManager.Helpers
{
    public static class SpellChekerDictionary
    {
        static DevExpress.XtraSpellChecker.SpellChecker spellChecker1;
        static OptionsSpelling optionsSpelling1 = new OptionsSpelling();
        public static async Task LoadOpenOfficeDictionariesAsync()
        {
            await Task.Run(() =>
           {
               // Once the checker exists, later calls to the load do nothing.
               if (spellChecker1 == null)
               {
                   spellChecker1 = new DevExpress.XtraSpellChecker.SpellChecker();
                   spellChecker1.CheckAsYouTypeOptions.CheckControlsInParentContainer = true;
                   spellChecker1.Culture = System.Globalization.CultureInfo.InvariantCulture;
                   spellChecker1.SpellCheckMode = SpellCheckMode.OnDemand;
                   // This pt-BR culture replaces the invariant culture set two lines above.
                   spellChecker1.Culture = new CultureInfo("pt-BR");

                   HunspellDictionary pt = new HunspellDictionary();
                   // Both paths are relative, so they are resolved against the process's current
                   // directory.
                   pt.DictionaryPath = "Dictionaries\\pt_BR.dic";
                   pt.GrammarPath = "Dictionaries\\pt_BR.aff";
                   pt.Culture = new CultureInfo("pt-BR");
                   spellChecker1.Dictionaries.Add(pt);

               }
           });
        }

        public static void SetSpellChecker(RichEditControl richEditControl)
        {
            richEditControl.SpellChecker = spellChecker1;
            // Every control receives the same OptionsSpelling instance, so a change to it affects
            // all of them.
            spellChecker1.SetSpellCheckerOptions(richEditControl, optionsSpelling1);
        }
    }
}
