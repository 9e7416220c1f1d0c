using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.ManufacturingDrawing
{
	/// <summary>
	/// Min and Max are public fields; later steps reassign them in place, so the same object is
	/// changed by every step.
	/// </summary>
	public class MinMaxPoints
	{
		public Point3D Min, Max;
		public MinMaxPoints(Point3D _min, Point3D _max)
		{
			this.Min = _min;
			this.Max = _max;
		}

		public bool Equals(MinMaxPoints other, double tolerance)
		{
			return Min.Equals(other.Min, tolerance) && Max.Equals(other.Max, tolerance);
		}
	}

	public class PossibleBreakRange
	{
		/// <summary>
		/// BreakLenght is computed once in the constructor and does not follow later changes to the
		/// two distances.
		/// </summary>
		public double DistanceStartPointToMin, DistanceStartPointToMax, BreakLenght;
		public PossibleBreakRange(double _min, double _max)
		{
			this.DistanceStartPointToMin = _min;
			this.DistanceStartPointToMax = _max;
			this.BreakLenght = DistanceStartPointToMax - DistanceStartPointToMin;
		}
	}

	public class BreakCalculator
	{
		// How much of the width of the sheets would the base view ideally take
		public const double relPercentageOfWidthForBaseView = 0.7;
		public const double firstScalingStep = 0.5;

		public struct ScalingOverride
		{
			public bool UseBreakScaling;
			public double BreakScaling;
			public ScalingOverride(bool useBreakScaling, double breakScaling)
			{
				this.UseBreakScaling = useBreakScaling;
				this.BreakScaling = breakScaling;
			}
		}

#region STEP_1 - Calculate Breaks
		/// <summary>
		/// Calls all steps for calculating the length of breaks
		/// relative to a cut which is gonna be sliced and cannot fit on one sheet.
		/// </summary>
		/// <param name="ranges">areaInformation.ParallelViewsInformation.MinMaxPoints</param>
		/// <param name="startPoint">startPointOfSegment</param>
		/// <param name="endPoint">endPoint</param>
		/// <param name="direction">direction of the segment</param>
		/// <param name="length">length of the cut in cm</param>
		/// <param name="relativeBufferSliceAroundFeature">The relative value to which a feature could be shortened.</param>
		/// <returns></returns>
		public static List<PossibleBreakRange> CalculateBreak(in List<MinMaxPoints> ranges, in Point3D startPoint, in Point3D endPoint, in UnitVector3D direction, in double length, in double relativeBufferSliceAroundFeature)
		{
			List<MinMaxPoints> rangesProjectedOnSegment = ProjectOnLine(in startPoint, in direction, in ranges);
			CheckMinMaxRelativeToStartPoint(in direction, rangesProjectedOnSegment);

			MinMaxPoints minMaxAtStart = new MinMaxPoints(startPoint, startPoint);
			MinMaxPoints minMaxAtEnd = new MinMaxPoints(endPoint, endPoint);
			rangesProjectedOnSegment.Add(minMaxAtStart);
			rangesProjectedOnSegment.Add(minMaxAtEnd);
			// Buffer worked example: length 200 with a relative value of 0.05 gives 10. Each range
			// is widened by 10 at both ends, but only where there is more than 10 to spare towards
			// start or end.
			double buffer = (length * relativeBufferSliceAroundFeature);

			foreach (var feature in rangesProjectedOnSegment)
			{
				if(feature.Min.DistanceTo(startPoint) > buffer)
				{
					// Move inwards
					feature.Min = feature.Min + -1 * buffer * direction;
				}
				if(feature.Max.DistanceTo(endPoint) > buffer)
				{
					// Move inwards
					feature.Max = feature.Max + buffer * direction;
				}
			}

			// The widening can push points past the segment ends, so they are clipped back before
			// sorting.
			RestrictToSegmentRange(in startPoint, in endPoint, in direction, ref rangesProjectedOnSegment);
			List<MinMaxPoints> rangesSorted = SortByMinDistanceToStartPoint(in startPoint, in rangesProjectedOnSegment);
			List<MinMaxPoints> mergedRanges = MergeRanges(in startPoint, in rangesSorted);
			
			List<PossibleBreakRange> possibleBreaks = new List<PossibleBreakRange>();
			// Fewer than two merged ranges leave no gap between ranges, so no breaks are found.
			if(mergedRanges.Count < 2) { return possibleBreaks; }

			for (int i = 0; i < mergedRanges.Count - 1; i++)
			{
				double distanceStartPointToCurrentMax = mergedRanges[i].Max.DistanceTo(startPoint);
				double distanceStartPointToNextMin = mergedRanges[i+1].Min.DistanceTo(startPoint);
				possibleBreaks.Add(new PossibleBreakRange(distanceStartPointToCurrentMax, distanceStartPointToNextMin));
			}

			return possibleBreaks;
		}

		/// <summary>
		/// Projects the min and max values of the areaInfo.ParallelViewsInformation.MinMaxPoints
		/// onto the segment, which should be shortened. 
		/// </summary>
		/// <param name="startPoint">Start point of the segment before break.</param>
		/// <param name="direction">Direction of the segment.</param>
		/// <param name="ranges">the areaInformation.ParallelViewsInformation.MinMaxPoints</param>
		/// <returns>The projected MinMaxPoints.</returns>
		public static List<MinMaxPoints> ProjectOnLine(in Point3D startPoint, in UnitVector3D direction, in List<MinMaxPoints> ranges)
		{
			List<MinMaxPoints> projectedPoints = new List<MinMaxPoints>();
			foreach (var minmax in ranges)
			{
				Point3D minProjected = ProjectPointOnLine(in startPoint, in direction, in minmax.Min);
				Point3D maxProjected = ProjectPointOnLine(in startPoint, in direction, in minmax.Max);
				projectedPoints.Add(new MinMaxPoints(minProjected, maxProjected));
			}
			return projectedPoints;
		}

		/// <summary>
		/// Helper function for "<see cref="PRIBEREN.Model.Algorithms.ManufacturingDrawing.BreakCalculator.ProjectOnLine"/>"
		/// </summary>
		/// <param name="startPoint">Start point of the segment before break.</param>
		/// <param name="direction">Direction of the segment.</param>
		/// <param name="point">Point projected onto the segment.</param>
		/// <returns></returns>
		public static Point3D ProjectPointOnLine(in Point3D startPoint, in UnitVector3D direction, in Point3D point)
		{
			// Calculate lambda (scalar), relative to the length of the direction vector
			Vector3D betweenVector = new Vector3D(point.X, point.Y, point.Z) - new Vector3D(startPoint.X, startPoint.Y, startPoint.Z);
			// The direction is a unit vector, so the dot product is the signed distance along the
			// line from startPoint.
			double lambda = betweenVector.ScalarProduct(direction.AsVector());
			Vector3D projected = new Vector3D(startPoint.X, startPoint.Y, startPoint.Z) + lambda * direction.AsVector();

			return new Point3D(projected.X, projected.Y, projected.Z);
		}

		/// <summary>
		/// Transforms the min and max values if neccessary. So that min is always relative to the startPoint.
		/// </summary>
		/// <param name="segmentDirection">Direction of the segment before the break actually occured</param>
		/// <param name="rangesProjected">the areaInformation.ParallelViewsInformation.MinMaxPoints but only the projected ones.</param>
		public static void CheckMinMaxRelativeToStartPoint(in UnitVector3D segmentDirection, List<MinMaxPoints> rangesProjected)
		{
			foreach (var range in rangesProjected)
			{
				// Ranges shorter than 0.0001 have no usable direction for a unit vector, so their
				// order is left as it is.
				if(range.Min.DistanceTo(range.Max) < 0.0001) 
				{ 
					// Ignore this.
					continue;
				}
				UnitVector3D distMinMax = (range.Max.AsVector() - range.Min.AsVector()).AsUnitVector();
				if (segmentDirection.ScalarProduct(distMinMax) < 0)
				{ // swap
					Point3D hold = range.Min;
					range.Min = range.Max;
					range.Max = hold;
				}
			}
		}

		/// <summary>
		/// Remove ranges which do not overlap with the segment in direction. 
		/// And restrict ranges to segment range.
		/// </summary>
		/// <param name="startPoint">Start point of the segment without break.</param>
		/// <param name="endPoint">End point of the segment without break</param>
		/// <param name="segmentDirection"></param>
		/// <param name="rangesProjected">The projected MinMaxPoints of all parallel views</param>
		public static void RestrictToSegmentRange(in Point3D startPoint, in Point3D endPoint, in UnitVector3D segmentDirection, ref List<MinMaxPoints> rangesProjected)
		{
			List<MinMaxPoints> overlapping = new List<MinMaxPoints>();
			double lengthSeg = startPoint.DistanceTo(endPoint);
			foreach (var range in rangesProjected)
			{
				double distanceMinToStart = range.Min.DistanceTo(startPoint);
				double distanceMinToEnd = range.Min.DistanceTo(endPoint);
				double distanceMaxToStart = range.Max.DistanceTo(startPoint);
				double distanceMaxToEnd = range.Max.DistanceTo(endPoint);

				// If max and min are both far away from the end of the segment, continue.
				if (distanceMinToEnd > lengthSeg && distanceMaxToEnd >= lengthSeg)
				{
					continue;
				}
				// If max and min are both far away from the start of the segment, continue.
				if (distanceMinToStart >= lengthSeg && distanceMaxToStart > lengthSeg)
				{
					continue;
				}
				overlapping.Add(range);
			}

			// Restrict to segment range by: 
			// Checking if minMax overlap. 
			// If so: Cut of the parts outside of the segment.
			foreach (var overlap in overlapping)
			{
				// The 0.0001 check prevents forming a unit vector from a zero-length difference.
				if (overlap.Min.DistanceTo(startPoint) > 0.0001)
				{
					UnitVector3D distMinStart = (overlap.Min.AsVector() - startPoint.AsVector()).AsUnitVector();
					if (distMinStart.ScalarProduct(segmentDirection) < 0)
					{ // Min outside segment range
						overlap.Min = startPoint;
					}
				}
				if(overlap.Max.DistanceTo(endPoint) > 0.0001)
				{ 
					UnitVector3D distEndMax = (endPoint.AsVector() - overlap.Max.AsVector()).AsUnitVector();
					if (distEndMax.ScalarProduct(segmentDirection) < 0)
					{ // Max outside segment range
						overlap.Max = endPoint;
					}
				}
			}
			// The list is replaced, not filtered in place, so the caller's reference now points to
			// the overlapping ranges only.
			rangesProjected = overlapping;
		}

		/// <summary>
		/// Sort the ranges os, that are start points are sorted relative to the segments start point.
		/// </summary>
		/// <param name="startPoint">Start point of the segment before break.</param>
		/// <param name="rangesProjected">The projected MinMaxPoints of all parallel views</param>
		/// <returns></returns>
		public static List<MinMaxPoints> SortByMinDistanceToStartPoint(in Point3D startPoint, in List<MinMaxPoints> rangesProjected)
		{
			// A local copy is needed because an 'in' parameter cannot be captured by a lambda.
			Point3D startPoint_local = new Point3D(startPoint.X, startPoint.Y, startPoint.Z);
			return rangesProjected.OrderBy(o => o.Min.DistanceTo(startPoint_local)).ToList();
		}

		/// <summary>
		/// Merge all ranges to one which overlap.
		/// </summary>
		/// <param name="startPoint">Start point of the segment before break.</param>
		/// <param name="sortedList">The and projected and sorted by distance from start list of MinMaxPoints.</param>
		/// <returns></returns>
		public static List<MinMaxPoints> MergeRanges(in Point3D startPoint, in List<MinMaxPoints> sortedList)
		{
			// Fewer than two entries return an empty list, not the single entry. Distances from
			// the start stand in for positions along the segment, which only holds after clipping.
			List<MinMaxPoints> mergedList = new List<MinMaxPoints>();
			if(sortedList.Count < 2) { return mergedList; }

			MinMaxPoints current = sortedList[0];
			for (int i = 1; i < sortedList.Count; i++)
			{
				if (current.Max.DistanceTo(startPoint) >= sortedList[i].Min.DistanceTo(startPoint))
				{
					// Overlapping
					if (current.Max.DistanceTo(startPoint) < sortedList[i].Max.DistanceTo(startPoint))
					{
						// Adjust Max
						current.Max = sortedList[i].Max;
					}
					// The last element is added only here, after it is merged into current, so the
					// final range is never lost.
					if (i == sortedList.Count - 1)
					{
						mergedList.Add(current);
					}
				}
				else
				{
					// Not overlapping
					mergedList.Add(current);
					// If this is the last entry. And there is no overlap. Add it aswell
					if (i == sortedList.Count - 1)
					{
						mergedList.Add(sortedList[i]);
					}
					else
					{
						current = sortedList[i];
					}
				}
			}

			return mergedList;
		}
#endregion

#region STEP_2 - Calculate final break positions
		// --- 1. Remove breaks if shorter than gap ---
		private static bool RemoveFirstScaledBreakFoundSmallerThanGap(in double scalingWithBreaks, in double gapOnSheetInCm, List<PossibleBreakRange> possibleBreaks)
		{
			PossibleBreakRange rangeShorterThanGap = null;
			foreach (var breakRange in possibleBreaks)
			{
				if(breakRange.BreakLenght * scalingWithBreaks <= gapOnSheetInCm)
				{
					rangeShorterThanGap = breakRange;
					break;
				}
			}

			if( rangeShorterThanGap != null) 
			{ 
				possibleBreaks.Remove(rangeShorterThanGap);
				return true;
			}

			return false;
		}

		private static void RemoveBreaksIfShorterThanGap
		(in double cutLengthInCM,
		 in double sheetWidth, in double sheetHeight,
		 in double barBBWidth, in double barBBHeight, in double textBlockHeight,
		 in double gapOnSheetInCm,
		 List<PossibleBreakRange> possibleBreaks)
		{
			double summedScaledLengthOfBreaks;
			double summedGapOnSheet;
			double scalingWithBreaks;
			// Dropping a break lengthens the drawn part and lowers the scaling, so other breaks
			// may fall below the gap; the loop runs until none do.
			do
			{
				summedScaledLengthOfBreaks = possibleBreaks.Sum((breakRange) => { return breakRange.BreakLenght; });
				summedGapOnSheet = (double)(possibleBreaks.Count * gapOnSheetInCm);
				// Scaling with reduced length
				scalingWithBreaks = ManufacturingDrawingHelpers.CalculateBaseScaling(in cutLengthInCM, in summedScaledLengthOfBreaks, in summedGapOnSheet, in sheetWidth, in sheetHeight, in barBBWidth, in barBBHeight, in textBlockHeight, relPercentageOfWidthForBaseView);
				// Remove the first break which is scaled shorter than the gap.
			} while (RemoveFirstScaledBreakFoundSmallerThanGap(in scalingWithBreaks, in gapOnSheetInCm, possibleBreaks));
		}

		// --- 2. Decrease scaling vertically/horizontally until small enough, then decrease breaks ---
		private static ScalingOverride RescaleInFixedSteps
		(in double cutLengthInCM,
		 in double sheetWidth, in double sheetHeight,
		 in double barBBWidth, in double barBBHeight, in double textBlockHeight,
		 in double gapOnSheetInCm,
		 ref List<PossibleBreakRange> possibleBreaks)
		{
			ScalingOverride scalingOverride = new ScalingOverride(false, 0);

			List<PossibleBreakRange> possibleBreaks_copy = new List<PossibleBreakRange>();
			foreach (var breakR in possibleBreaks)
			{
				possibleBreaks_copy.Add(new PossibleBreakRange(breakR.DistanceStartPointToMin, breakR.DistanceStartPointToMax));
			}

			double summedScaledLengthOfBreaks;
			double summedGapOnSheet;
			double scalingWithBreaks;
			double scalingWithoutBreaks;
			do
			{
				scalingOverride = new ScalingOverride(false, 0);

				summedScaledLengthOfBreaks = possibleBreaks_copy.Sum((breakRange) => { return breakRange.BreakLenght; });
				summedGapOnSheet = (double)(possibleBreaks_copy.Count * gapOnSheetInCm);
				// Scaling with reduced length
				scalingWithBreaks = ManufacturingDrawingHelpers.CalculateBaseScaling(in cutLengthInCM, in summedScaledLengthOfBreaks, in summedGapOnSheet, in sheetWidth, in sheetHeight, in barBBWidth, in barBBHeight, in textBlockHeight, percentageOfSheetWidth: relPercentageOfWidthForBaseView);
				// Scaling without reduced length
				scalingWithoutBreaks = ManufacturingDrawingHelpers.CalculateBaseScaling(in cutLengthInCM, 0, 0, in sheetWidth, in sheetHeight, in barBBWidth, in barBBHeight, in textBlockHeight, percentageOfSheetWidth: relPercentageOfWidthForBaseView);


				// Start 0.5 cutLength reduction
				if (0.35 * sheetWidth < scalingWithoutBreaks * cutLengthInCM && scalingWithoutBreaks * cutLengthInCM < relPercentageOfWidthForBaseView * sheetWidth)
				{
					//// 1. Use 0.35
					if (scalingWithBreaks * (cutLengthInCM - summedScaledLengthOfBreaks) + summedGapOnSheet < 0.35 * sheetWidth)
					{
						double newCutLength = cutLengthInCM + (-0.35 * sheetWidth + summedGapOnSheet) / scalingWithBreaks;
						// facP is the amount each break gives up, shared evenly and taken half
						// from each side, so every break keeps its centre.
						double facP = (summedScaledLengthOfBreaks - newCutLength) / possibleBreaks_copy.Count;
						foreach (var breakR in possibleBreaks_copy)
						{
							breakR.BreakLenght = breakR.BreakLenght - facP;
							breakR.DistanceStartPointToMin = breakR.DistanceStartPointToMin + facP / 2;
							breakR.DistanceStartPointToMax = breakR.DistanceStartPointToMax - facP / 2;
						}
						scalingOverride = new ScalingOverride(true, scalingWithBreaks);
					}
					//// 2. Stop at 0.35 and use 0.5
					else
					{
						double calculateScalingWithFixedSteps = ManufacturingDrawingHelpers.CalculateBaseScaling(in cutLengthInCM, in summedScaledLengthOfBreaks, in summedGapOnSheet, in sheetWidth, in sheetHeight, in barBBWidth, in barBBHeight, in textBlockHeight, percentageOfSheetWidth: firstScalingStep);
						scalingOverride = new ScalingOverride(true, calculateScalingWithFixedSteps);
					
					}
				}
				// Start 0.7 cutLength reduction
				else if (relPercentageOfWidthForBaseView * sheetWidth <= scalingWithoutBreaks * cutLengthInCM)
				{
					//// 1. Use 0.7
					if (scalingWithBreaks * (cutLengthInCM - summedScaledLengthOfBreaks) + summedGapOnSheet < relPercentageOfWidthForBaseView * sheetWidth)
					{
						double newCutLength = cutLengthInCM + (-relPercentageOfWidthForBaseView * sheetWidth + summedGapOnSheet) / scalingWithBreaks;
						double facP = (summedScaledLengthOfBreaks - newCutLength) / possibleBreaks_copy.Count;

						if (newCutLength >= 0)
						{
							foreach (var breakR in possibleBreaks_copy)
							{
								breakR.BreakLenght = breakR.BreakLenght - facP;
								breakR.DistanceStartPointToMin = breakR.DistanceStartPointToMin + facP / 2;
								breakR.DistanceStartPointToMax = breakR.DistanceStartPointToMax - facP / 2;
							}
							scalingOverride = new ScalingOverride(true, scalingWithBreaks);
						}
					}
					//// 2. Stop at 0.7 and replace breaks with simple visual break
					else
					{
						scalingOverride = new ScalingOverride(false, 0);
					}
				}
				else
				{
					scalingOverride = new ScalingOverride(false, 0);
				}
			} while (RemoveFirstScaledBreakFoundSmallerThanGap(in scalingWithBreaks, in gapOnSheetInCm, possibleBreaks_copy));

			// The override from the last pass is the one returned.
			if (possibleBreaks_copy.Count == 0) { possibleBreaks_copy = null; }
			possibleBreaks = possibleBreaks_copy;
			return scalingOverride;
		}

		public static ScalingOverride FilterBreakOperationPositions
		(in Point3D startPoint, in Point3D endPoint,
		 in double cutLengthInCM,
		 in double sheetWidth, in double sheetHeight,
		 in double barBBWidth, in double barBBHeight, in double textBlockHeight,
		 in double minimumRelativeGapLength,
		 in double gapOnSheetInCm,
		 ref List<PossibleBreakRange> possibleBreaks)
		{
			// This changes the caller's list in place; the length filter then replaces it with a
			// new list.
			RemoveBreaksIfShorterThanGap(in cutLengthInCM, in sheetWidth, in sheetHeight, in barBBWidth, in barBBHeight, in textBlockHeight, in gapOnSheetInCm, possibleBreaks);
			// minLength worked example: relative 0.1 with a 300 cm cut keeps only breaks longer
			// than 30.
			double minLength = (double)(minimumRelativeGapLength * cutLengthInCM);
			possibleBreaks = possibleBreaks.Where((breakRange) => { return breakRange.BreakLenght > minLength; }).ToList();
			return RescaleInFixedSteps(in cutLengthInCM, in sheetWidth, in sheetHeight, in barBBWidth, in barBBHeight, in textBlockHeight, in gapOnSheetInCm, ref possibleBreaks);
		}
#endregion
	}
}
