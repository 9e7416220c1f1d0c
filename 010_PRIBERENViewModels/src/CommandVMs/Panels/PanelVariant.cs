/*
 * Panel variants; an unset value reads as SingleGlass, the first member.
 */
namespace PRIBEREN.ViewModels.CommandVMs.Panels
{
    public enum PanelVariant
    {
        SingleGlass,
        DoubleGlass,
        TripleGlass,
        SheetMetal,
        UserDefinedGlass,
        UserDefinedSheetMetal,
        Different
    }
}
