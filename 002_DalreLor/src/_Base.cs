/*
 * Provides two angle types, tag structs that select native category types, an owning wrapper for a
 * native transformation options block, a read-only result holder and an abstract input result.
 * Radians and Degrees each store one double and convert implicitly into each other. Callers pass
 * the static tags in Category as ignored first arguments to TransformationOptions methods; each
 * such argument only picks an overload, which builds a default native tag and forwards it with the
 * native pointer to Module1. A TransformationOptions must be disposed to free its native block.
 */
using System;
using System.Runtime.CompilerServices;
namespace DalreLor {
    /// <summary>
    /// An angle in radians stored as one double with no normalization, so 3π and -π stay distinct
    /// values and are not wrapped into a range.
    /// </summary>
    public struct Radians
    {
        /// <summary>
        /// Shared static zero and π values. Because Radians is a struct, reading these fields gives
        /// the caller a copy.
        /// </summary>
        public static Radians Zero = new Radians(0);
        public static Radians PI = new Radians(Math.PI);
        double m_value;
        public Radians(double value)
        {
            m_value = value;
        }

        public double Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }
        /// <summary>
        /// Prints the radian value and its degree equivalent, each with at most two decimals in the
        /// current culture. For example, Radians(Math.PI) gives "3.14 rad / 180°".
        /// </summary>
        public override string ToString()
        {
            string fmt = "0.##";
            return string.Format("{0} rad / {1}°", this.Value.ToString(fmt), ((Degrees)this).Value.ToString(fmt));
        }
        /// <summary>
        /// Writes the stored double through the pointer into the first eight bytes of the native
        /// angle. It returns the same pointer, so the caller can fill native storage in place.
        /// </summary>
        public static unsafe priberen.@base.Radians* op_Implicit(priberen.@base.Radians* a, Radians rad)
        {
            *(double*)a = rad.m_value;
            return a;
        }
        /// <summary>
        /// Must be written as a cast. It returns the stored radians unchanged.
        /// </summary>
        public static explicit operator double(Radians rad)
        {
            return rad.m_value;
        }
        /// <summary>
        /// Implicit, so a Radians can be passed where a Degrees is expected. The value is
        /// multiplied by 180 and then divided by π, so π/2 becomes about 90.
        /// </summary>
        public static implicit operator Degrees(Radians rad)
        {

            return new Degrees(rad.m_value * 180 / Math.PI);
        }
        public static Radians operator -(Radians lhs,Radians rhs)
        {
            return new Radians(lhs.m_value - rhs.m_value);
        }
        public static Radians operator -(Radians rad)
        {
            return new Radians(-rad.m_value);
        }
        public static Radians operator +(Radians lhs,Radians rhs)
        {
            return new Radians(lhs.m_value + rhs.m_value);
        }
        /// <summary>
        /// Scalar multiplication is declared on both sides, so 2 * r and r * 2 give the same angle.
        /// </summary>
        public static Radians operator *(double lhs,Radians rhs)
        {
            return new Radians(rhs.m_value * lhs);
        }
        public static Radians operator *(Radians lhs,double rhs)
        {
            return new Radians(lhs.m_value * rhs);
        }
        /// <summary>
        /// Dividing two angles gives a plain ratio with no unit; for example, π divided by π/2 is
        /// 2. A zero divisor follows double rules and yields infinity or NaN instead of throwing.
        /// </summary>
        public static double operator /(Radians lhs,Radians rhs)
        {
            return lhs.m_value / rhs.m_value;
        }
        public static Radians operator /(Radians lhs,double rhs)
        {
            return new Radians(lhs.m_value / rhs);
        }
        /// <summary>
        /// Equality and ordering compare the raw doubles exactly, with no tolerance. A NaN angle is
        /// therefore unequal to every angle, itself included.
        /// </summary>
        public static bool operator ==(Radians lhs,Radians rhs)
        {
            return lhs.m_value == rhs.m_value;
        }
        public static bool operator !=(Radians lhs,Radians rhs)
        {
            return lhs.m_value != rhs.m_value;
        }
        public static bool operator <(Radians lhs,Radians rhs)
        {
            return lhs.m_value < rhs.m_value;
        }
        public static bool operator >(Radians lhs,Radians rhs)
        {
            return lhs.m_value > rhs.m_value;
        }
        public static bool operator <=(Radians lhs,Radians rhs)
        {
            return lhs.m_value <= rhs.m_value;
        }
        public static bool operator >=(Radians lhs,Radians rhs)
        {
            return lhs.m_value >= rhs.m_value;
        }
    }

    /// <summary>
    /// The degree counterpart of Radians, with the same single-double layout and the same set of
    /// arithmetic and comparison operators.
    /// </summary>
    public struct Degrees
    {
        double m_value;
        public Degrees(double value)
        {
            m_value = value;
        }

        public double Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }
        /// <summary>
        /// Lists radians first, just like Radians.ToString, so both types print the same layout.
        /// For example, Degrees(90) gives "1.57 rad / 90°".
        /// </summary>
        public override string ToString()
        {
            string fmt = "0.##";
            return string.Format("{0} rad / {1}°", ((Radians)this).Value.ToString(fmt), this.Value.ToString(fmt));
        }
        /// <summary>
        /// Copies the stored degree value through the pointer into the native angle and returns
        /// that same pointer.
        /// </summary>
        public static unsafe priberen.@base.Degrees* op_Implicit(priberen.@base.Degrees* a, Degrees deg)
        {
            *(double*)a = deg.m_value;
            return a;
        }
        public static explicit operator double(Degrees deg)
        {
            return deg.m_value;
        }
        /// <summary>
        /// The value is multiplied by π and then divided by 180, so 180 degrees becomes Math.PI and
        /// 90 becomes about 1.57.
        /// </summary>
        public static implicit operator Radians(Degrees deg)
        {

            return new Radians(deg.m_value * Math.PI / 180);
        }
        public static Degrees operator -(Degrees lhs,Degrees rhs)
        {
            return new Degrees(lhs.m_value - rhs.m_value);
        }
        public static Degrees operator -(Degrees rad)
        {
            return new Degrees(-rad.m_value);
        }
        public static Degrees operator +(Degrees lhs,Degrees rhs)
        {
            return new Degrees(lhs.m_value + rhs.m_value);
        }
        public static Degrees operator *(double lhs,Degrees rhs)
        {
            return new Degrees(rhs.m_value * lhs);
        }
        public static Degrees operator *(Degrees lhs,double rhs)
        {
            return new Degrees(lhs.m_value * rhs);
        }
        public static double operator /(Degrees lhs,Degrees rhs)
        {
            return lhs.m_value / rhs.m_value;
        }
        public static Degrees operator /(Degrees lhs,double rhs)
        {
            return new Degrees(lhs.m_value / rhs);
        }
        /// <summary>
        /// Compares exactly, the same way the Radians operators do.
        /// </summary>
        public static bool operator ==(Degrees lhs,Degrees rhs)
        {
            return lhs.m_value == rhs.m_value;
        }
        public static bool operator !=(Degrees lhs,Degrees rhs)
        {
            return lhs.m_value != rhs.m_value;
        }
        public static bool operator <(Degrees lhs,Degrees rhs)
        {
            return lhs.m_value < rhs.m_value;
        }
        public static bool operator >(Degrees lhs,Degrees rhs)
        {
            return lhs.m_value > rhs.m_value;
        }
        public static bool operator <=(Degrees lhs,Degrees rhs)
        {
            return lhs.m_value <= rhs.m_value;
        }
        public static bool operator >=(Degrees lhs,Degrees rhs)
        {
            return lhs.m_value >= rhs.m_value;
        }
    }

    /// <summary>
    /// A tag type with no data. Its indexer is emitted under the name Native, takes a pointer to
    /// the matching native category type and returns that pointer unchanged.
    /// </summary>
    public struct PlaceCategory
    {
        [IndexerName("Native")]
        public unsafe priberen.data.Categories.Place* this[priberen.data.Categories.Place* a] => a;
    }

    /// <summary>
    /// A tag that maps to the native Translate category in the same pass-through way.
    /// </summary>
    public struct TranslateCategory
    {
        [IndexerName("Native")]
        public unsafe priberen.data.Categories.Translate* this[priberen.data.Categories.Translate* a] => a;
    }

    /// <summary>
    /// A tag that maps to the native Rotate category.
    /// </summary>
    public struct RotateCategory
    {
        [IndexerName("Native")]
        public unsafe priberen.data.Categories.Rotate* this[priberen.data.Categories.Rotate* a] => a;
    }

    /// <summary>
    /// Besides its own native tag, this holds instance fields for the position and direction
    /// subcategory tags, reachable as Category.Reflect.Position and Category.Reflect.Direction.
    /// </summary>
    public struct ReflectCategory
    {
        public PositionCategory Position;
        public DirectionCategory Direction;
        [IndexerName("Native")]
        public unsafe priberen.data.Categories.Reflect* this[priberen.data.Categories.Reflect* a] => a;

        /// <summary>
        /// Passes through a pointer to the native Reflect.Position type.
        /// </summary>
        public struct PositionCategory
        {
            [IndexerName("Native")]
            public unsafe priberen.data.Categories.Reflect.Position* this[priberen.data.Categories.Reflect.Position* a] => a;
        }

        public struct DirectionCategory
        {
            [IndexerName("Native")]
            public unsafe priberen.data.Categories.Reflect.Direction* this[priberen.data.Categories.Reflect.Direction* a] => a;
        }
    }

    /// <summary>
    /// Holds tags for three source points and three destination points, each tied to its own native
    /// Align subcategory type.
    /// </summary>
    public struct AlignCategory
    {
        public FirstSourcePointCategory FirstSourcePoint;
        public FirstDestPointCategory FirstDestPoint;
        public SecondSourcePointCategory SecondSourcePoint;
        public SecondDestPointCategory SecondDestPoint;
        public ThirdSourcePointCategory ThirdSourcePoint;
        public ThirdDestPointCategory ThirdDestPoint;
        [IndexerName("Native")]
        public unsafe priberen.data.Categories.Align* this[priberen.data.Categories.Align* a] => a;

        /// <summary>
        /// Each of the six nested point tags below follows the same pattern, returning the pointer
        /// it is given.
        /// </summary>
        public struct FirstSourcePointCategory
        {
            [IndexerName("Native")]
            public unsafe priberen.data.Categories.Align.FirstSourcePoint* this[priberen.data.Categories.Align.FirstSourcePoint* a] => a;
        }

        public struct FirstDestPointCategory
        {
            [IndexerName("Native")]
            public unsafe priberen.data.Categories.Align.FirstDestPoint* this[priberen.data.Categories.Align.FirstDestPoint* a] => a;
        }

        public struct SecondSourcePointCategory
        {
            [IndexerName("Native")]
            public unsafe priberen.data.Categories.Align.SecondSourcePoint* this[priberen.data.Categories.Align.SecondSourcePoint* a] => a;
        }

        public struct SecondDestPointCategory
        {
            [IndexerName("Native")]
            public unsafe priberen.data.Categories.Align.SecondDestPoint* this[priberen.data.Categories.Align.SecondDestPoint* a] => a;
        }

        public struct ThirdSourcePointCategory
        {
            [IndexerName("Native")]
            public unsafe priberen.data.Categories.Align.ThirdSourcePoint* this[priberen.data.Categories.Align.ThirdSourcePoint* a] => a;
        }

        public struct ThirdDestPointCategory
        {
            [IndexerName("Native")]
            public unsafe priberen.data.Categories.Align.ThirdDestPoint* this[priberen.data.Categories.Align.ThirdDestPoint* a] => a;
        }
    }

    /// <summary>
    /// A tag for the native BasePoint category.
    /// </summary>
    public struct BasePointCategory
    {
        [IndexerName("Native")]
        public unsafe priberen.data.Categories.BasePoint* this[priberen.data.Categories.BasePoint* a] => a;
    }

    /// <summary>
    /// A tag for the native BaseAngle category.
    /// </summary>
    public struct BaseAngleCategory
    {
        [IndexerName("Native")]
        public unsafe priberen.data.Categories.BaseAngle* this[priberen.data.Categories.BaseAngle* a] => a;
    }

    /// <summary>
    /// Despite its name, this tag maps to the native Accept category type.
    /// </summary>
    public struct FinalizeCategory
    {
        [IndexerName("Native")]
        public unsafe priberen.data.Categories.Accept* this[priberen.data.Categories.Accept* a] => a;
    }

    /// <summary>
    /// Static tag instances that let callers write Category.Align or Category.Reflect as an
    /// overload selector. They carry no state, because every tag struct is empty apart from its
    /// nested tag fields.
    /// </summary>
    public struct Category
    {
        public static PlaceCategory Place;
        public static TranslateCategory Translate;
        public static RotateCategory Rotate;
        public static ReflectCategory Reflect;
        public static AlignCategory Align;
        public static BasePointCategory BasePoint;
        public static BaseAngleCategory BaseAngle;
    }

    /// <summary>
    /// Owns a native options block handed over at construction and frees it on Dispose. Setters
    /// write through Module1 or directly into the block and return this, so calls chain, as in
    /// options.Interruptible(true).ShowRubberBandLine(Category.Align, false).
    /// </summary>
    public class TransformationOptions : IDisposable
    {
        /// <summary>
        /// The native block owned by this instance. It is assigned only in the constructor.
        /// </summary>
        unsafe priberen.data.TransformationOptions* _Native;
        /// <summary>
        /// Set by _Dispose after the first release, so repeated Dispose calls free the native block
        /// only once.
        /// </summary>
        bool _Disposed = false;
        /// <summary>
        /// Internal, so only this assembly wraps native blocks. The new instance takes ownership of
        /// the pointer, and Dispose frees it.
        /// </summary>
        internal unsafe TransformationOptions(priberen.data.TransformationOptions* native)
        {
            _Native = native;
            _Disposed = false;
        }

        /// <summary>
        /// The guarded release used on the disposing path. It runs _quit at most once.
        /// </summary>
        private unsafe void _Dispose()
        {
            if (!_Disposed) {
                _quit();
                _Disposed = true;
            }
        }
        /// <summary>
        /// Skips a null pointer. Otherwise it calls Module1.cbk on the block and then
        /// Module1.delete with the pointer and a fixed constant. This method does not set _Disposed
        /// itself.
        /// </summary>
        unsafe private void _quit()
        {
            var native = _Native;
            if (native != null) {
                Module1.cbk(native);
                Module1.delete(native,6160UL);
            }
        }

        /// <summary>
        /// Unlike the other options, this setter writes the flag directly into the first byte of
        /// the native block instead of calling into Module1.
        /// </summary>
        public unsafe TransformationOptions InitialFocus(bool value)
        {
            *(bool*)_Native = value;
            return this;
        }
        /// <summary>
        /// Reads back the same first byte of the native block.
        /// </summary>
        public unsafe bool InitialFocus()
        {
            return *(bool*)_Native;
        }
        /// <summary>
        /// The tag argument is ignored. This overload forwards a default native Align tag to
        /// Module1.cjr along with the pointer and the value, while the tagless setter below passes
        /// no tag.
        /// </summary>
        public unsafe TransformationOptions Allow3dCoordinates(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjr(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions Allow3dCoordinates(bool value)
        {
            Module1.cjr(_Native,value);
            return this;
        }
        /// <summary>
        /// This option has getters for the Align, Reflect and Place tags and for no tag, but
        /// setters only for the Align tag and for no tag.
        /// </summary>
        public unsafe bool Allow3dCoordinates(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjr(_Native,tag);
        }
        public unsafe bool Allow3dCoordinates(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjr(_Native,tag);
        }
        /// <summary>
        /// The Place tag adds no native tag, so this makes the same Module1.cjr call as the tagless
        /// getter.
        /// </summary>
        public unsafe bool Allow3dCoordinates(PlaceCategory _)
        {
            return Module1.cjr(_Native);
        }
        public unsafe bool Allow3dCoordinates()
        {
            return Module1.cjr(_Native);
        }
        /// <summary>
        /// Follows the same tag pattern through Module1.cjq, but without a Place overload. The
        /// Align overloads forward an Align tag, the Reflect getter forwards a Reflect tag, and the
        /// plain forms forward none.
        /// </summary>
        public unsafe TransformationOptions Interruptible(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjq(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions Interruptible(bool value)
        {
            Module1.cjq(_Native,value);
            return this;
        }
        public unsafe bool Interruptible(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjq(_Native,tag);
        }
        public unsafe bool Interruptible(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjq(_Native,tag);
        }
        public unsafe bool Interruptible()
        {
            return Module1.cjq(_Native);
        }
        /// <summary>
        /// Routed through Module1.cjp with the same Align and Reflect tag overloads as
        /// Interruptible.
        /// </summary>
        public unsafe TransformationOptions BasePointElevation(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjp(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions BasePointElevation(bool value)
        {
            Module1.cjp(_Native,value);
            return this;
        }
        public unsafe bool BasePointElevation(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjp(_Native,tag);
        }
        public unsafe bool BasePointElevation(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjp(_Native,tag);
        }
        public unsafe bool BasePointElevation()
        {
            return Module1.cjp(_Native);
        }
        /// <summary>
        /// Routed through Module1.cjo. The setter returns this for chaining, and the getters return
        /// the value Module1 reports.
        /// </summary>
        public unsafe TransformationOptions AllowNullResponse(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjo(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions AllowNullResponse(bool value)
        {
            Module1.cjo(_Native,value);
            return this;
        }
        public unsafe bool AllowNullResponse(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjo(_Native,tag);
        }
        public unsafe bool AllowNullResponse(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjo(_Native,tag);
        }
        public unsafe bool AllowNullResponse()
        {
            return Module1.cjo(_Native);
        }
        /// <summary>
        /// Routed through Module1.cjn. Tagged and untagged calls reach different Module1 overloads,
        /// so a value set with the Align tag is read back with the Align getter.
        /// </summary>
        public unsafe TransformationOptions ShowRubberBandLine(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjn(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions ShowRubberBandLine(bool value)
        {
            Module1.cjn(_Native,value);
            return this;
        }
        public unsafe bool ShowRubberBandLine(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjn(_Native,tag);
        }
        public unsafe bool ShowRubberBandLine(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjn(_Native,tag);
        }
        public unsafe bool ShowRubberBandLine()
        {
            return Module1.cjn(_Native);
        }
        /// <summary>
        /// Routed through Module1.cjm with the same overload layout as the options above.
        /// </summary>
        public unsafe TransformationOptions AcceptOnNullResponse(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjm(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions AcceptOnNullResponse(bool value)
        {
            Module1.cjm(_Native,value);
            return this;
        }
        public unsafe bool AcceptOnNullResponse(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjm(_Native,tag);
        }
        public unsafe bool AcceptOnNullResponse(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjm(_Native,tag);
        }
        public unsafe bool AcceptOnNullResponse()
        {
            return Module1.cjm(_Native);
        }
        /// <summary>
        /// Routed through Module1.cjl. The Align tag is created fresh as a default value on each
        /// call.
        /// </summary>
        public unsafe TransformationOptions HighlightDraggedEntity(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjl(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions HighlightDraggedEntity(bool value)
        {
            Module1.cjl(_Native,value);
            return this;
        }
        public unsafe bool HighlightDraggedEntity(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjl(_Native,tag);
        }
        public unsafe bool HighlightDraggedEntity(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjl(_Native,tag);
        }
        public unsafe bool HighlightDraggedEntity()
        {
            return Module1.cjl(_Native);
        }
        /// <summary>
        /// Routed through Module1.cjk with Align and Reflect tagged forms and a plain form.
        /// </summary>
        public unsafe TransformationOptions EnableOSnapZSelection(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjk(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions EnableOSnapZSelection(bool value)
        {
            Module1.cjk(_Native,value);
            return this;
        }
        public unsafe bool EnableOSnapZSelection(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjk(_Native,tag);
        }
        public unsafe bool EnableOSnapZSelection(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjk(_Native,tag);
        }
        public unsafe bool EnableOSnapZSelection()
        {
            return Module1.cjk(_Native);
        }
        /// <summary>
        /// Routed through Module1.cjh with the same tag layout.
        /// </summary>
        public unsafe TransformationOptions LocalOSnapZ(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cjh(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions LocalOSnapZ(bool value)
        {
            Module1.cjh(_Native,value);
            return this;
        }
        public unsafe bool LocalOSnapZ(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cjh(_Native,tag);
        }
        public unsafe bool LocalOSnapZ(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cjh(_Native,tag);
        }
        public unsafe bool LocalOSnapZ()
        {
            return Module1.cjh(_Native);
        }
        /// <summary>
        /// Routed through Module1.cja with the same tag layout.
        /// </summary>
        public unsafe TransformationOptions EnableUcsSelection(AlignCategory _,bool value)
        {
            var tag = default(priberen.data.Categories.Align);
            Module1.cja(_Native,tag,value);
            return this;
        }
        public unsafe TransformationOptions EnableUcsSelection(bool value)
        {
            Module1.cja(_Native,value);
            return this;
        }
        public unsafe bool EnableUcsSelection(AlignCategory _)
        {
            var tag = default(priberen.data.Categories.Align);
            return Module1.cja(_Native,tag);
        }
        public unsafe bool EnableUcsSelection(ReflectCategory _)
        {
            var tag = default(priberen.data.Categories.Reflect);
            return Module1.cja(_Native,tag);
        }
        public unsafe bool EnableUcsSelection()
        {
            return Module1.cja(_Native);
        }
        /// <summary>
        /// Unlike the other options, this one has no category overloads and always calls
        /// Module1.ciy without a tag.
        /// </summary>
        public unsafe TransformationOptions ShowOriginal(bool value)
        {
            Module1.ciy(_Native,value);
            return this;
        }
        public unsafe bool ShowOriginal()
        {
            return Module1.ciy(_Native);
        }
        /// <summary>
        /// Gives code inside the assembly the raw pointer. The pointer stays owned by this instance
        /// and is freed when it is disposed.
        /// </summary>
        internal unsafe priberen.data.TransformationOptions* Native
        {
            get
            {
                return _Native;
            }
        }

        /// <summary>
        /// When disposing is true, the release goes through the _Disposed guard. When it is false,
        /// _quit runs directly and the flag is not set.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                _Dispose();
            }
            else {
                _quit();
            }
        }
        /// <summary>
        /// Frees the native block and tells the garbage collector to skip finalization, because the
        /// release has already run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Holds the outcome of a transformation. Its fields are internal and filled within the
    /// assembly, and callers can only read them through the properties.
    /// </summary>
    public sealed class TransformationResult
    {
        internal bool _Canceled;
        internal Point3d _Position;
        /// <summary>
        /// Stored in radians. Callers can still read it as Degrees through the implicit conversion.
        /// </summary>
        internal Radians _Rotation;
        internal Vector3d _Scaling;
        internal bool _Reflected;
        public bool Canceled
        {
            get
            {
                return _Canceled;
            }
        }

        public Point3d Position
        {
            get
            {
                return _Position;
            }
        }

        public Radians Rotation
        {
            get
            {
                return _Rotation;
            }
        }

        public Vector3d Scaling
        {
            get
            {
                return _Scaling;
            }
        }

        public bool Reflected
        {
            get
            {
                return _Reflected;
            }
        }
    }
    /// <summary>
    /// An abstract input result whose queries are all left to derived classes. IsKeyword is
    /// overloaded to take either one keyword or no argument.
    /// </summary>
    public abstract class InputResult
    {
        public abstract bool IsValue();
        public abstract bool IsKeyword(string keyword);
        public abstract bool IsKeyword();
        public abstract bool IsCanceled();
        public abstract bool IsEmpty();
        public abstract string Keyword();
    }
}
