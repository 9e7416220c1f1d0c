/*
 * Typed ModelProperty subclasses that move one named value between a model instance and the
 * IGenData returned by GetGen. Each one supplies how to read a value given the data and a default,
 * how to compare two values, and how to write the current value. Scalar, enum and matrix
 * properties use their name as the key and skip writing when the data is null. Object-ID
 * properties take their name from the ID type and store through that type's own Get, Save and
 * Clear. The Axis, Surface and Panel variants clear the stored ID instead of saving when the value
 * is null.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    internal class ModelPropertyMM : ModelProperty<Millimeter>
    {
        internal ModelPropertyMM(string name, Millimeter defValue, IInstanceRef owner, bool isDefProp)
            : base(name, defValue, owner, isDefProp) { }

        /// <summary>
        /// Null data gives the default; otherwise the raw number is read, with the default's number
        /// as fallback, and wrapped again.
        /// </summary>
        protected override Millimeter Read(IGenData gen, Millimeter defVal)
        {
            return gen != null ? new Millimeter(gen.Get(_Name, defVal.Value)) : defVal;
        }

        /// <summary>
        /// Values within 1e-10 of each other count as equal.
        /// </summary>
        protected override bool AreEqual(Millimeter first, Millimeter second) => Millimeter.AreEqual(first, second, 1e-10);

        protected override void WriteToGen()
        {
            var gen = GetGen();
            if (gen != null)
                gen.Set(_Name, Value.Value);
        }
    }
    internal class ModelPropertyMatrix2D : ModelProperty<Matrix2D>
    {
        internal ModelPropertyMatrix2D(string name, Matrix2D defValue, IInstanceRef owner, bool isDefProp)
            : base(name, defValue, owner, isDefProp) { }

        /// <summary>
        /// Null data and a null result from Get both give the default.
        /// </summary>
        protected override Matrix2D Read(IGenData gen, Matrix2D defVal)
            => (gen?.Get(_Name, defVal)) ?? defVal;

        /// <summary>
        /// Compares with a 1e-10 tolerance, while Matrix3D below uses exact ==.
        /// </summary>
        protected override bool AreEqual(Matrix2D first, Matrix2D second) => first.IsEqualTo(second, 1e-10);

        protected override void WriteToGen()
        {
            IGenData gen = GetGen();
			if (gen is null)
			{
				return;
			}
			gen.Set(_Name, Value);
        }
    }
    internal class ModelPropertyMatrix3D : ModelProperty<Matrix3D>
    {
        internal ModelPropertyMatrix3D(string name, Matrix3D defValue, IInstanceRef owner, bool isDefProp)
            : base(name, defValue, owner, isDefProp) { }

        protected override Matrix3D Read(IGenData gen, Matrix3D defVal)
            => (gen?.Get(_Name, defVal)) ?? defVal;

        protected override bool AreEqual(Matrix3D first, Matrix3D second) => first == second;

        protected override void WriteToGen()
        {
            IGenData gen = GetGen();
			if (gen is null)
			{
				return;
			}
			gen.Set(_Name, Value);
        }
    }
    internal class ModelPropertyAxisID : ModelPropertyObjectID<AxisID>
    {
        internal ModelPropertyAxisID(AxisID defValue, IInstanceRef owner, bool isDefProp)
            : base(defValue, owner, isDefProp) { }

        /// <summary>
        /// A null from AxisID.Get means no stored ID, so the default is used.
        /// </summary>
        protected override AxisID Read(IGenData gen, AxisID defVal)
            => (AxisID.Get(gen)) ?? defVal;

        /// <summary>
        /// A null value clears the stored ID when data exists; a non-null one is saved by the base
        /// class.
        /// </summary>
        protected override void WriteToGen()
        {
            if (Value == null)
            {
                IGenData gen = GetGen();
				if (gen is null)
				{
					return;
				}
				AxisID.Clear(gen);
            }
            else
                base.WriteToGen();
        }
    }
    internal class ModelPropertySurfaceID : ModelPropertyObjectID<SurfaceID>
    {
        internal ModelPropertySurfaceID(SurfaceID defValue, IInstanceRef owner, bool isDefProp)
            : base(defValue, owner, isDefProp) { }

        protected override SurfaceID Read(IGenData gen, SurfaceID defVal)
            => (SurfaceID.Get(gen)) ?? defVal;

        protected override void WriteToGen()
        {
            if (Value == null)
            {
                SurfaceID.Clear(GetGen());
                return;
            }
            else
                base.WriteToGen();
        }
    }

    internal class ModelPropertyPanelID : ModelPropertyObjectID<PanelID>
    {
        internal ModelPropertyPanelID(PanelID defValue, IInstanceRef owner, bool isDefProp)
            : base(defValue, owner, isDefProp) { }

        protected override PanelID Read(IGenData gen, PanelID defVal)
            => (PanelID.Get(gen)) ?? defVal;

        protected override void WriteToGen()
        {
            if (Value == null)
            {
                PanelID.Clear(GetGen());
                return;
            }
            else
                base.WriteToGen();
        }
    }


    /// <summary>
    /// The name comes from ObjectID_Ex.GetTypeId&lt;T&gt;() rather than the caller; T needs a
    /// parameterless constructor.
    /// </summary>
    internal abstract class ModelPropertyObjectID<T> : ModelProperty<T> where T : ObjectID_Ex, new()
    {
        internal ModelPropertyObjectID(T defValue, IInstanceRef owner, bool isDefProp)
            : base(ObjectID_Ex.GetTypeId<T>(), defValue, owner, isDefProp) { }

        protected override bool AreEqual(T first, T second)
            => first.Equals(second);

        protected override void WriteToGen() => Value.Save(GetGen());
    }


    internal class ModelPropertyEnum<T> : ModelProperty<T> where T : System.Enum
    {
        internal ModelPropertyEnum(string name, T defValue, IInstanceRef owner, bool isDefProp)
            : base(name, defValue, owner, isDefProp) { }

        protected override T Read(IGenData gen, T defVal)
        {
            // Null data gives the default without any lookup.
            return gen != null ? gen.Get<T>(_Name, defVal) : defVal;
        }

        protected override bool AreEqual(T first, T second) => first.Equals(second);

        protected override void WriteToGen()
        {
            var gen = GetGen();
            if (gen != null)
                gen.Set(_Name, Value);
        }
    }

    internal class ModelPropertyInt : ModelProperty<int>
    {
        internal ModelPropertyInt(string name, int defValue, IInstanceRef owner, bool isDefProp)
            : base(name, defValue, owner, isDefProp) { }

        protected override int Read(IGenData gen, int defVal)
        {
            return gen != null ? gen.Get(_Name, defVal) : defVal;
        }

        protected override bool AreEqual(int first, int second) => first == second;

        protected override void WriteToGen()
        {
            var gen = GetGen();
            if (gen != null)
                gen.Set(_Name, Value);
        }
    }
}
