/*
 * ImportPage subclass that adds nothing of its own and passes its text straight to the base.
 */
namespace CircuitManager.Helpers;

public class CongregationImportPage : ImportPage
{
    public CongregationImportPage(string text) : base(text)
    {
    }
}
