/*
 * Holds a two-part identifier as a pair of longs. Equals and GetHashCode compare it by value, and
 * there are two emptiness tests: isNullOrEmpty needs both parts to be non-zero, while isNull and
 * IsNull look only at PartLow.
 */
namespace DalreLor
{
    public partial class Ename
    {
        public long PartLow;
        public long PartHigh;

        public unsafe Ename(long* e0)
        {
            set(e0);
        }

        public Ename()
        {
            PartHigh = 0;
            PartLow = 0;
        }

        /// <summary>
        /// Returns true for null, or when either part is zero, so an Ename with PartLow 5 and
        /// PartHigh 0 counts as empty. A non-null argument is cast to Ename before its parts are
        /// read.
        /// </summary>
        public static bool isNullOrEmpty(object e)
        {
            int res;

            res = 0;

            if (e == null)
            {
                return true;
            }

            if (((Ename)e).PartLow == 0 || ((Ename)e).PartHigh == 0)
            {
                res = 1;
            }

            return (res > 0);
        }

        public override bool Equals(object e)
        {
            int res;

            res = 0;

            if (object.ReferenceEquals(null, e))
            {
                return false;
            }

            if (object.ReferenceEquals(e, this))
            {
                return true;
            }

            if (e.GetType() != this.GetType())
            {
                return false;
            }

            if (((Ename)e).PartLow == PartLow && ((Ename)e).PartHigh == PartHigh)
            {
                res = 1;
            }

            return (res > 0);
        }

        /// <summary>
        /// XOR of the two part hashes, so equal instances always hash alike. Instances whose parts
        /// are swapped also collide.
        /// </summary>
        public override int GetHashCode()
        {
            return (PartLow.GetHashCode() ^ PartHigh.GetHashCode());
        }

        public bool isNull()
        {
            int res;

            res = 0;

            if (PartLow == 0)
            {
                res = 1;
            }

            return (res > 0);
        }

        public bool IsNull
        {
            get { return isNull(); }
        }
    }
}
