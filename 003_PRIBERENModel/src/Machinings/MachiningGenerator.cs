/*
 * Defines a generator that creates latches, notches, plane cuts, miter cuts and joint cuts on a
 * bar part segment and returns each as an untyped object. Callers pass those objects back in to
 * update a position, read generated data or clear them, so each one stays paired with the segment
 * it was made for. UpdateStatus reports an update as not required, successful or failed.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Machinings.Data;
using static PRIBEREN.Model.Machinings.Data.CutLineData;
using static PRIBEREN.Model.Machinings.Data.CutPlaneData;

namespace PRIBEREN.Model.Machinings
{
	public enum UpdateStatus
	{
		NotRequired,
		Success,
		Failed
	}

	public interface IMachiningGenerator
	{
		object GenerateLatch(IBarPartSegment owner, LatchImpl.CalculationParams calcParams);

		object GenerateNotch(IBarPartSegment owner, NotchImpl.CalculationParams calcParams);

		object GenerateCutPlane(IBarPartSegment owner, PartCutPlaneImpl.CalculationParams calculationParams);

		object GenerateMiterCut(IBarPartSegment owner, MiterCutImpl.CalculationParams calculationParams, CutPlaneData geometryData, AxisPointType position);

		object GenerateJointCut(IBarPartSegment owner, JointCutImpl.CalculationParams calculationParams, CutLineData geometryData, AxisPointType position);

		/// <summary>
		/// The two overloads differ only in the type of the previous parameters, which selects the
		/// miter or joint variant at compile time.
		/// </summary>
		UpdateStatus UpdatePosition( IBarPartSegment owner, object nativeObject, MiterCutImpl.CalculationParams previousParams, AxisPointType position);
		
		UpdateStatus UpdatePosition(IBarPartSegment owner, object nativeObject, JointCutImpl.CalculationParams previousParams, AxisPointType position);

		IGenData GetGenData(IBarPartSegment owner, object obj);

		void Clear(object obj);

		// correct order when drawing machining - most intricate should be drawn last, pairs are placed next to each other
		List<List<Tuple<IGenData, object>>> ReadFeatures_old(IBarPartSegment segment);

		// conveniently flattened version of ReadFeatures_old
		List<Tuple<IGenData, object>> ReadFeatures(IBarPartSegment segment);
	}
}
