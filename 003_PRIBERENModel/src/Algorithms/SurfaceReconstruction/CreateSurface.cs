using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.SurfaceReconstruction
{
	/// <summary>
	/// One loop search result with the in-plane tolerance it was found with.
	/// </summary>
	public class LoopsResult
	{
        public CommonLoops Loops { get; private set; }
        public Millimeter TolerancePointInPlane { get; private set; }

        public LoopsResult(CommonLoops loops, Millimeter tolerancePointInPlane)
		{
			Loops = loops;
            TolerancePointInPlane = tolerancePointInPlane;
        }
	}

	/// <summary>
	/// Base class for processing the Algorithm to find cut loops.
	/// </summary>
	/// <remarks>Do not implement methods for cleaning up irregular loops in this class but in the derived classes.</remarks>
	public abstract class CreateSurface
	{
        /// <summary>
        /// Describes the state of the state machine that is processing the Algorithm step-by-step.
        /// </summary>
        protected enum ProcessState { CreateMap, FindLoops, CleanLoops, Finished, Failed }

        /// <summary>
        /// The numeric values are fixed explicitly and should keep their numbers.
        /// </summary>
        public enum SurfaceReconstructionResult
        {
            Ok = 0,
            UnknownErrorInPriberen = 1,
            InvalidToleranceValue = 2,
            CleanLoopsFailed = 3,
            NoPartComponentDefinition = 4,
            UnknownErrorInApollon = 5,
            NoFacesFound = 6,
            InvalidSketch = 7,
            BetterResultPossible = 8
        }

        public const int MaxEdgesInFace = 50;
        public const int MaxLoopsPerEdge = 2;

        /// <summary>
        /// MapObject which groups all edges, nodes and faces of the given wire frame.
        /// </summary>
        protected Map _Map;
        protected CommonMap _CommonMap;
		/// <summary>
		/// Current state of the state machine
		/// </summary>
		protected ProcessState _State;
		/// <summary>
		/// Vertex distance allowed during the search for neighboring nodes in edges.
		/// </summary>
		protected readonly Millimeter _TolerancePointDistance;
        /// <summary>
        /// Approximation of faces that may not deviate more from their own plane than this value.
        /// </summary>
        protected Millimeter _TolerancePointInPlane;
        /// <summary>
        /// Starts at zero and is not set in this class.
        /// </summary>
        protected Millimeter TolerancePointInPlaneUsed { get; set; } = new Millimeter(0);
        /// <summary>
        /// Max difference of collinear lines
        /// </summary>
        private readonly Millimeter _ToleranceEdgeCollinearity = new Millimeter(0.2);

        private readonly Millimeter _TolerancePointInPlaneInc;

        protected readonly Vector3D? _RemoveFarthestPlaneInDirection;

        private string _NextStateName; // for debugging

        protected readonly LoopFinderVapa.NextEdgesStrategyType _NextEdgesStrategyType;

        protected CreateSurface(Millimeter tolerancePointDistance, Millimeter tolerancePointInPlane, Vector3D? removeFarthestPlaneInDirection, LoopFinderVapa.NextEdgesStrategyType nextEdgesStrategyType)
        {
            _TolerancePointDistance = tolerancePointDistance;
            _TolerancePointInPlane = tolerancePointInPlane;
            // The increment equals the start tolerance, so repeated steps give multiples of it,
            // e.g. 0.5, 1.0, 1.5.
            _TolerancePointInPlaneInc = _TolerancePointInPlane;
            _RemoveFarthestPlaneInDirection = removeFarthestPlaneInDirection;
            _NextEdgesStrategyType = nextEdgesStrategyType;
        }

        protected abstract double MillimeterToPlatformValue(Millimeter millimeter);

        /// <summary>
        /// The maximum angle (in degrees) between two faces that are considered as one planar face which may be removed. 
        /// </summary>
        public double MaxAngleForPlaneRemoval { get; set; }
        

        public int AmountFoundLoops { get; set; }

        public abstract SurfaceReconstructionResult Process(bool automaticProgress);

        protected CommonLoops FindLoops(Map map)
		{
			// Millimeter tolerances are converted to platform units before they reach the loop
			// finder.
			LoopFinderVapa loopFinder = new LoopFinderVapa(map, MillimeterToPlatformValue(_ToleranceEdgeCollinearity), MillimeterToPlatformValue(_TolerancePointInPlane), _NextEdgesStrategyType);


			return loopFinder.GetLoops();
		}

		/// <summary>
		/// Delete redundant edges in the loops.
		/// </summary>
		public void CleanLoops(CommonLoops loops, int maxEdgesInFace, int maxFacesPerEdge, Vector3D? removeFarthestPlaneInDirection)
		{
			try
			{
				LoopCleaner cleaner = new LoopCleaner(_Map, loops, in maxEdgesInFace, in maxFacesPerEdge, in removeFarthestPlaneInDirection, MillimeterToPlatformValue(_TolerancePointDistance), MaxAngleForPlaneRemoval, MillimeterToPlatformValue(_TolerancePointInPlane));
				// The cleaned result is assigned only to the parameter, so the caller keeps its
				// own reference.
				loops = cleaner.Cleanup();
			}
			catch (Exception e)
			{
				// Any cleaning failure is rethrown as CleanLoopsFailed with the original as inner
				// exception.
				throw new PriberenException<SurfaceReconstructionError>(SurfaceReconstructionError.CleanLoopsFailed, "Cleaning loops failed", e);
			}
		}
		
		protected void UpdateStateName()
		{
            _NextStateName = Enum.GetName(typeof(ProcessState), _State);
		}

        protected void CalcNextTolerance()
        {
            Millimeter newTolerance = _TolerancePointInPlane + _TolerancePointInPlaneInc;
            _TolerancePointInPlane = newTolerance;
        }

        /// <summary>
        /// Returns null on an empty list; otherwise the result with most loops, the earliest one on
        /// ties.
        /// </summary>
        protected static LoopsResult DetermineBestLoops(List<LoopsResult> loopsResults)
		{
			if (loopsResults.Count == 0)
			{
				return null;
			}
			int maxNumberOfLoops = -1;
			int indexOfResult = -1;
            for (int i = 0; i < loopsResults.Count; i++)
			{
                int numberOfLoops = loopsResults[i].Loops.Count;
                if (numberOfLoops > maxNumberOfLoops)
				{
					maxNumberOfLoops = numberOfLoops;
					indexOfResult = i;
				}
			}
			return loopsResults[indexOfResult];
		}

        /// <summary>
        /// Compiled only in DEBUG builds; calls vanish otherwise.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected static void DebugOutLoopsResults(in List<LoopsResult> loopsResults)
        {
            if (loopsResults.Count == 0)
            {
                return;
            }

            foreach (var loopsResult in loopsResults)
            {
            }
        }
    }
}
