/*
 * Left, Right or Undefined; an unset Orientation reads as Left, not Undefined.
 */
namespace PRIBEREN.ViewModels.CommandVMs.AuxiliaryConstruction.AuxiliaryConstructionParts
{
    public enum Orientation
    {
        Left,
        Right,
        Undefined
    }
}
