/*
 * Gives lazy access to four millimetre model parameters of one component definition: start and end
 * additional length, cut length and base length. Each typed constructor casts its argument up and
 * hands it to the ComponentDefinition constructor, which stores it for the life of the object. The
 * first read of a property builds its ModelParameterMM from a name and a flag, initializes it
 * against the stored definition and caches it. Later reads reuse that same object, so Init runs at
 * most once per property.
 */
namespace Model.Impl.Inventor.PlatformObjects
{
    using global::Inventor;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Data.Units;

    /// <summary>
    /// Class holding parameters of cut parts
    /// </summary>
    internal class BarPartSegmentProps
    {
        private readonly ComponentDefinition _ComponentDefinition;

        internal BarPartSegmentProps(ComponentDefinition componentDefinition)
        {
            _ComponentDefinition = componentDefinition;
        }

        /// <summary>
        /// Casting to the base type makes overload resolution pick the ComponentDefinition
        /// constructor; without the cast this constructor would be chosen again.
        /// </summary>
        internal BarPartSegmentProps(AssemblyComponentDefinition componentDefinition)
            : this(componentDefinition as ComponentDefinition)
        { }

        internal BarPartSegmentProps(PartComponentDefinition componentDefinition)
            : this(componentDefinition as ComponentDefinition)
        { }

        internal const string StartAdditionalLenName = "StartAdditionalLen";

        private ModelParameterMM _StartAdditionalLen;

        internal ModelParameterMM StartAdditionalLen
        {
            get
            {
                if (_StartAdditionalLen == null)
                {
                    _StartAdditionalLen = new ModelParameterMM(StartAdditionalLenName, false);
                    _StartAdditionalLen.Init(_ComponentDefinition);
                }
                return _StartAdditionalLen;
            }
        }

        internal const string EndAdditionalLenName = "EndAdditionalLen";

        private ModelParameterMM _EndAdditionalLen;

        internal ModelParameterMM EndAdditionalLen
        {
            get
            {
                if (_EndAdditionalLen == null)
                {
                    _EndAdditionalLen = new ModelParameterMM(EndAdditionalLenName, false);
                    _EndAdditionalLen.Init(_ComponentDefinition);
                }
                return _EndAdditionalLen;
            }
        }

        private ModelParameterMM _CutLength;

        internal ModelParameterMM CutLength
        {
            get
            {
                if (_CutLength == null)
                {
                    // Unlike the other three parameters, this one has no public name constant, and
                    // it is the only one created with the flag set to true.
                    _CutLength = new ModelParameterMM("CutLength", true);
                    _CutLength.Init(_ComponentDefinition);
                }
                return _CutLength;
            }
        }

        internal const string BaseLengthName = @"Length";

        private ModelParameterMM _BaseLength;

        internal ModelParameterMM BaseLength
        {
            get
            {
                if (_BaseLength == null)
                {
                    _BaseLength = new ModelParameterMM(BaseLengthName, false);
                    _BaseLength.Init(_ComponentDefinition);
                }
                return _BaseLength;
            }
        }
    }
}
