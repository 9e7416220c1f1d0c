/*
 * Holds two lengths, a flag and a scale factor in one mutable struct, filled in by a single
 * constructor.
 */
using PRIBEREN.Model;

namespace Model.Impl.Inventor
{
    public struct BreakCreationParameters
    {
        public double CutOutPartsLengthSum_;
        public double AddedBreaksLength_;
        public bool ChangedScaling_;
        public double Scaling_;

        /// <summary>
        /// Copies each argument unchanged; a default instance instead leaves both lengths and the
        /// scale at zero and the flag false.
        /// </summary>
        public BreakCreationParameters(double CutOutPartsLengthSum, double AddedBreaksLength, bool ChangedScaling, double Scaling)
        {
            CutOutPartsLengthSum_ = CutOutPartsLengthSum;
            AddedBreaksLength_ = AddedBreaksLength;
            ChangedScaling_ = ChangedScaling;
            Scaling_ = Scaling;
        }
    }
}
