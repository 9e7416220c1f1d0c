/*
 * Computes the scale factor for a cut's base view so that the shortened cut, plus any break gaps,
 * fills a share of the sheet width. The result is then capped so that the base height plus twice
 * the base width still fits a share of the sheet height. CalculatePerspectiveScaling is the same
 * calculation with no cutout, no gaps and a 0.7 width share.
 */
namespace PRIBEREN.Model.Algorithms.ManufacturingDrawing
{
	public class ManufacturingDrawingHelpers
	{
		public static double CalculateBaseScaling(in double cutLength, in double cutoutLength, in double addedBreaksLength, in double sheetWidth, in double sheetHeight, in double baseWidth, in double baseHeight, in double textBlockHeight, in double percentageOfSheetWidth = 0.7)
		{
			// Make basic view smaller so that you have space for front/top/right
			double cutLengthAdjusted = cutLength - cutoutLength;
			// The first term fits the shortened length into the chosen share of the sheet width.
			// The second term leaves room for gaps that are already in sheet units. Example:
			// sheetWidth 42, cutLength 100, cutoutLength 40, gaps 2, share 0.7 gives 42/60*0.7 -
			// 2/60 ≈ 0.457, and 0.457*60 + 2 ≈ 29.4, which is 0.7*42.
			double scaleWidth = sheetWidth / cutLengthAdjusted * percentageOfSheetWidth - addedBreaksLength / cutLengthAdjusted;

			// Scale smaller, if height is still to big.
			double heightToHeight = (baseHeight + baseWidth * 2) * scaleWidth;
			// The view stack measures baseHeight + 2*baseWidth once scaled. It may take at most
			// 30% of the height left above the text block. If it takes more, the smaller of the
			// two scales is kept.
			if (heightToHeight > (sheetHeight - textBlockHeight) * 0.3)
			{
				heightToHeight = baseHeight + baseWidth * 2;
				double altHeightScaleFormula = (sheetHeight - textBlockHeight) / heightToHeight * 0.3;
				scaleWidth = altHeightScaleFormula < scaleWidth ? altHeightScaleFormula : scaleWidth;
			}
			return scaleWidth;
		}

		public static double CalculatePerspectiveScaling(in double cutLength, in double sheetWidth, in double sheetHeight, in double baseWidth, in double baseHeight, in double textBlockHeight)
		{
			double cutoutLength = 0;
			double addedBreaksLength = 0;
			double percentageOfSheetWidth = 0.7;
			return CalculateBaseScaling(in cutLength, in cutoutLength, in addedBreaksLength, in sheetWidth, in sheetHeight, in baseWidth, in baseHeight, in textBlockHeight, in percentageOfSheetWidth);
		}
	}
}
