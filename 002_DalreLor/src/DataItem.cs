/*
 * Wraps a native CBravatecDataItem pointer and gives typed access to its values. When the item is
 * a directory, it also gives access to directory operations. get(object key, ref object val) reads
 * the runtime type of val's current value and routes to the matching typed get overload; the
 * nullable overloads route through the int and double ones. mergeFrom, sort and HasItem first test
 * Module1.dqg, the same test isDir exposes. They pass Module1.dcl of the pointer on only when that
 * test holds. The mutating operations return this, so calls can be chained.
 */
using System;
using System.Diagnostics;
using BRAVATEC;

namespace DalreLor
{
    public partial class DataItem : System.IDisposable
    {
        /// <summary>
        /// Public so that other code can reach the native item; setFromPtr passes it to
        /// Module1.eai, and internalPtr exposes its address.
        /// </summary>
        public unsafe CBravatecDataItem* m_pItem;

        public unsafe DataItem(CBravatecDataItem* pItem)
        {
            this.m_pItem = (CBravatecDataItem*)0;
            // Stores the given pointer as is, without the dfn and dap steps the other constructors
            // use.
            this.m_pItem = pItem;
        }

        public unsafe DataItem(DataItem item)
        {
            this.m_pItem = (CBravatecDataItem*)0;
            // A null source gives a fresh default item, built as in the parameterless constructor.
            if (item == null)
            {
                CBravatecDataItem* memory = (CBravatecDataItem*)Module1.dfn(72uL);
                CBravatecDataItem* created;
                try
                {
                    if (memory == null)
                    {
                        created = (CBravatecDataItem*)0;
                    }
                    else
                    {
                        created = Module1.dap(memory);
                    }
                }
                catch
                {
                    Module1.dfm(memory);
                    throw;
                }
                this.m_pItem = created;
            }
            else
            {
                CBravatecDataItem* source = item.m_pItem;
                // A non-null source goes through Module1.ebn without a dfn block, and ebn's result
                // becomes this item's pointer.
                this.m_pItem = Module1.ebn(source);
            }
        }

        public unsafe DataItem()
        {
            this.m_pItem = (CBravatecDataItem*)0;
            CBravatecDataItem* memory = (CBravatecDataItem*)Module1.dfn(72uL);
            CBravatecDataItem* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecDataItem*)0;
                }
                else
                {
                    created = Module1.dap(memory);
                }
            }
            catch
            {
                Module1.dfm(memory);
                throw;
            }
            this.m_pItem = created;
        }

        private void DisposeManaged()
        {
            this.ReleaseNative();
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to Dump from builds compiled without DEBUG; the body
        /// is empty either way.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void Dump()
        {
        }

        public unsafe void setFromPtr(long ptr)
        {
            Module1.eai(this.m_pItem, ptr);
        }

        public unsafe long internalPtr()
        {
            // Returns the pointer's address as a 64-bit integer, the same form that setFromPtr
            // accepts.
            return (long)this.m_pItem;
        }

        /// <summary>
        /// val works as a type selector: the exact runtime type of its current value picks the
        /// typed overload, and a null val returns false with no lookup. Matching uses GetType()
        /// equality, so an unlisted type such as long, or a subclass of a listed type, falls
        /// through and returns false. On failure val keeps its original value. For example, val = 0
        /// (a boxed int) calls the int overload, and if that yields 5, val becomes a boxed 5.
        /// </summary>
        public bool get(object key, ref object val)
        {
            string text = null;
            Ename ename = null;
            Color color = null;
            string[] array = null;
            int[] array2 = null;
            double[] array3 = null;
            Point3d point3d = null;
            Vertex vertex = null;
            if (val == null)
            {
                return false;
            }
            bool result = false;
            if (val.GetType() == typeof(string))
            {
                text = null;
                result = this.get(key, ref text);
                if (result)
                {
                    val = text;
                }
            }
            else if (val.GetType() == typeof(short))
            {
                short val2 = 0;
                result = this.get(key, ref val2);
                if (result)
                {
                    val = val2;
                }
            }
            else if (val.GetType() == typeof(int))
            {
                int val3 = 0;
                result = this.get(key, ref val3);
                if (result)
                {
                    val = val3;
                }
            }
            else if (val.GetType() == typeof(bool))
            {
                // A bool is read as an int, and any nonzero value becomes true; for example, 2
                // gives true.
                int num = 0;
                result = this.get(key, ref num);
                if (result)
                {
                    val = (num != 0);
                }
            }
            else if (val.GetType() == typeof(DateTime))
            {
                DateTime time = new DateTime();
                result = this.get(key, ref time);
                if (result)
                {
                    val = time;
                }
            }
            else if (val.GetType() == typeof(double))
            {
                double val4 = 0.0;
                result = this.get(key, ref val4);
                if (result)
                {
                    val = val4;
                }
            }
            else if (val.GetType() == typeof(Ename))
            {
                ename = null;
                result = this.get(key, ref ename);
                if (result)
                {
                    val = ename;
                }
            }
            else if (val.GetType() == typeof(Color))
            {
                color = null;
                result = this.get(key, ref color);
                if (result)
                {
                    val = color;
                }
            }
            else if (val.GetType() == typeof(string[]))
            {
                array = null;
                result = this.get(key, ref array);
                if (result)
                {
                    val = array;
                }
            }
            else if (val.GetType() == typeof(int[]))
            {
                array2 = null;
                result = this.get(key, ref array2);
                if (result)
                {
                    val = array2;
                }
            }
            else if (val.GetType() == typeof(double[]))
            {
                array3 = null;
                result = this.get(key, ref array3);
                if (result)
                {
                    val = array3;
                }
            }
            else if (val.GetType() == typeof(Point3d))
            {
                // Point3d and Vertex get a fresh instance rather than null before the typed call.
                point3d = new Point3d();
                result = this.get(key, ref point3d);
                if (result)
                {
                    val = point3d;
                }
            }
            else if (val.GetType() == typeof(Vertex))
            {
                vertex = new Vertex();
                result = this.get(key, ref vertex);
                if (result)
                {
                    val = vertex;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads through the int overload; on failure val is left as it was, and may still be null.
        /// </summary>
        public bool get(object key, ref int? val)
        {
            int val2 = 0;
            bool result = this.get(key, ref val2);
            if (result)
            {
                int? num = val2;
                val = num;
            }
            return result;
        }

        /// <summary>
        /// Reads through the double overload, with the same rule that failure leaves val untouched.
        /// </summary>
        public bool get(object key, ref double? val)
        {
            double val2 = 0.0;
            bool result = this.get(key, ref val2);
            if (result)
            {
                double? num = val2;
                val = num;
            }
            return result;
        }

        /// <summary>
        /// A null source or a non-directory target leaves this item unchanged and returns it. The
        /// byte cast keeps the numeric value, so each MergeMode value maps to the
        /// CBravatecDataDir.MergeMode member with the same number.
        /// </summary>
        public unsafe DataItem mergeFrom(DataItem from, MergeMode mode)
        {
            if (from == null)
            {
                return this;
            }
            if (!Module1.dqg(this.m_pItem))
            {
                return this;
            }
            CBravatecDataItem* source = from.m_pItem;
            Module1.efg(Module1.dcl(this.m_pItem), Module1.dcl(source), (CBravatecDataDir.MergeMode)(byte)mode);
            return this;
        }

        /// <summary>
        /// Defaults to MergeMode.kNoReplace.
        /// </summary>
        public DataItem mergeFrom(DataItem from)
        {
            return this.mergeFrom(from, MergeMode.kNoReplace);
        }

        /// <summary>
        /// Returns this untouched when the item is not a directory; otherwise all is passed to
        /// Module1.eff unchanged.
        /// </summary>
        public unsafe DataItem sort(bool all)
        {
            if (!Module1.dqg(this.m_pItem))
            {
                return this;
            }
            Module1.eff(Module1.dcl(this.m_pItem), all);
            return this;
        }

        /// <summary>
        /// Same as sort(false).
        /// </summary>
        public DataItem sort()
        {
            return this.sort(false);
        }

        public unsafe bool isDir()
        {
            return Module1.dqg(this.m_pItem);
        }

        /// <summary>
        /// Returns false for non-directories without consulting the key. Otherwise key.data()
        /// supplies the raw key pointer, so a null key throws NullReferenceException.
        /// </summary>
        public unsafe bool HasItem(DataKey key)
        {
            if (!Module1.dqg(this.m_pItem))
            {
                return false;
            }
            return Module1.efe(Module1.dcl(this.m_pItem), key.data());
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) calls ReleaseNative directly, while Dispose(true) reaches it through
            // DisposeManaged.
            if (!disposing)
            {
                this.ReleaseNative();
                return;
            }
            this.DisposeManaged();
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
