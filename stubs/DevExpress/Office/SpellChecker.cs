// Stand-in for DevExpress Spell Checker (DevExpress.XtraSpellChecker and its Native namespace): keeps its settings,
// dictionaries and the controls given to it; its Hunspell dictionaries are read with WeCantSpell.Hunspell, and the rich
// text editor (RichEdit.cs) marks the words they lack.
using System.Globalization;
using System.Windows.Forms;

namespace DevExpress.XtraSpellChecker
{
    public enum SpellCheckMode { OnDemand, AsYouType }

    public class OptionsSpelling { }

    public class CheckAsYouTypeOptions
    {
        public bool CheckControlsInParentContainer { get; set; }
    }

    /// <summary>A Hunspell (OpenOffice) dictionary: its .dic and .aff files.</summary>
    public class HunspellDictionary
    {
        public string DictionaryPath { get; set; }
        public string GrammarPath { get; set; }
        public CultureInfo Culture { get; set; }
    }

    public class SpellChecker : Component
    {
        public CheckAsYouTypeOptions CheckAsYouTypeOptions { get; } = new();
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
        public SpellCheckMode SpellCheckMode { get; set; }
        public List<HunspellDictionary> Dictionaries { get; } = new();
        /// <summary>The spelling options set for each control.</summary>
        public Dictionary<Control, OptionsSpelling> ControlOptions { get; } = new();
        public void SetSpellCheckerOptions(Control control, OptionsSpelling options) => ControlOptions[control] = options;

        private Task<List<WeCantSpell.Hunspell.WordList>> wordLists;
        /// <summary>The dictionaries' word lists, read once away from the UI thread; a dictionary whose files are missing is
        /// left out.</summary>
        internal Task<List<WeCantSpell.Hunspell.WordList>> WordLists => wordLists ??= Task.Run(() => Dictionaries.Select(d =>
        {
            try { return WeCantSpell.Hunspell.WordList.CreateFromFiles(d.DictionaryPath, d.GrammarPath); }
            catch (IOException) { return null; }
        }).Where(l => l != null).ToList());
    }
}

namespace DevExpress.XtraSpellChecker.Native { internal static class NamespaceMarker { } }
