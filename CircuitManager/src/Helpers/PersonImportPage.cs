/*
 * Wizard page for pasting the people's JSON, adding nothing to ImportPage.
 */
namespace CircuitManager.Helpers
{
    public class PersonImportPage : ImportPage
    {
        public PersonImportPage(string text)
            : base(text) { }
    }
}
