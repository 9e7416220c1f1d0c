/*
 * Sheet sizes for manufacturing drawings: a default, A0 to A4, letters A to F, and sizes named by
 * two dimensions.
 */
namespace PRIBEREN.Model
{
    public enum ManufacturingDrawingSheetSize
    {
        Default,
        A0,
        A1,
        A2,
        A3,
        A4,
        A,
        B,
        C,
        D,
        E,
        F,
        NinexTwelve,
        TwelvexEighteen,
        EighteenxTwentyfour,
        TwentyfourxThirtySix,
        ThirtyxFourTwo,
        FourtyTwoxThirty,
    }
}
