/*
 * Wraps one named user parameter of an Inventor part or assembly definition and holds its value in
 * millimetres. Before Init binds the wrapper, the value lives only in a local cache. Init binds to
 * an existing parameter of that name, or creates one seeded from the cache. After binding, reads
 * and writes go straight to the parameter, converting between centimetres and millimetres. Exists
 * only scans by name and binds nothing.
 */
using System;
using I = Inventor;
using M = PRIBEREN.Model;
using MD = PRIBEREN.Model.Data;
using MDU = PRIBEREN.Model.Data.Units;

namespace Model.Impl.Inventor
{
    internal abstract class ModelParameter
    {
        private readonly bool _AsProperty;
        private string _Name;
        protected I.UserParameter _Parameter;

        internal string Name { get { return _Name; } }
        protected bool AsProperty { get { return _AsProperty; } }

        protected ModelParameter(string name, bool asProperty = false)
        {
            _Name = name;
            _AsProperty = asProperty;
        }

        protected abstract void Init(I.UserParameters parameters);

        /// <summary>
        /// The cast sends the call to the ComponentDefinition overload below; without it this
        /// overload would call itself forever.
        /// </summary>
        internal void Init(I.PartComponentDefinition componentDefinition) => Init(componentDefinition as I.ComponentDefinition);

        internal void Init(I.ComponentDefinition componentDefinition)
        {
            // Only part and assembly definitions carry the user parameters used here; any other
            // kind, including null, throws.
            switch (componentDefinition) {
            case I.PartComponentDefinition partComponentDefinition: {
                Init(partComponentDefinition.Parameters.UserParameters);
                return;
            }
            case I.AssemblyComponentDefinition assemblyCompDefinition: {
                Init(assemblyCompDefinition.Parameters.UserParameters);
                return;
            }
            default: {
                throw new Exception("Unknonw componentDefinition");
            }
            }
        }

        /// <summary>
        /// True once Init has bound to or created a parameter; before that, values sit only in the
        /// cache.
        /// </summary>
        internal bool IsInitialized() => _Parameter != null;

        internal bool Exists(I.PartComponentDefinition componentDefinition)
            => Exists(componentDefinition as I.ComponentDefinition);

        internal bool Exists(I.ComponentDefinition componentDefinition)
        {
            switch (componentDefinition) {
            case I.PartComponentDefinition partComponentDefinition: {
                return Exists(partComponentDefinition.Parameters.UserParameters, _Name);
            }
            case I.AssemblyComponentDefinition assemblyCompDefinition: {
                return Exists(assemblyCompDefinition.Parameters.UserParameters, _Name);
            }
            default: {
                throw new Exception("Unknonw componentDefinition");
            }
            }
        }

        /// <summary>
        /// A linear scan comparing names exactly; an empty collection gives false.
        /// </summary>
        private static bool Exists(I.UserParameters parameters, string name)
        {
            foreach (I.UserParameter parameter in parameters) {
                if (parameter.Name == name) {
                    return true;
                }
            }
            return false;
        }
    }

    internal class ModelParameterMM : ModelParameter
    {
        /// <summary>
        /// Starts as Null and holds any value assigned before Init; it also keeps the last value
        /// written afterwards.
        /// </summary>
        private MDU.Millimeter _InitVal = MDU.Millimeter.Null;

        internal ModelParameterMM(string name, bool asProperty = false) : base(name, asProperty)
        {

        }

        internal MDU.Millimeter Value
        {
            // Example: a bound parameter holding 1.8 reads back as 18 mm.
            get { return _Parameter != null ? new MDU.Centimeter(_Parameter._Value).ToMillimeter() : _InitVal; }
            set
            {
                // Assigning an equal value does nothing, so the parameter is written only on a
                // real change.
                if (!MDU.Millimeter.AreEqual(Value, value)) {
                    _InitVal = value;
                    if (_Parameter != null) {
                        _Parameter._Value = _InitVal.ToCentimeter().Value;
                    }
                }
            }
        }

        protected override void Init(I.UserParameters parameters)
        {
            if (parameters == null) {
                return;
            }
            // The name indexer is tried only on a non-empty collection; a missing name throws, is
            // swallowed, and leads to creation below.
            if (parameters.Count > 0) {
                try {
                    _Parameter = parameters[Name];
                    _InitVal = MDU.Centimeter.ToMillimeter(_Parameter._Value);
                    return;
                }
                catch {
                }
            }
            // The new parameter is seeded with the value cached before Init, given in internal
            // centimetre units, so a thickness assigned earlier is kept.
            _Parameter = parameters.AddByValue(Name, _InitVal.ToCentimeter().Value, I.UnitsTypeEnum.kMillimeterLengthUnits);
            // Only a newly created parameter gets the property flag; a bound existing one keeps
            // its own setting.
            _Parameter.ExposedAsProperty = AsProperty;
        }
    }
}
