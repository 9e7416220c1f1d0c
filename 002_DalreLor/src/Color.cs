/*
 * Wraps one native CBravatecColor pointer in a managed, disposable object. Each constructor passes
 * 72 to Module1.dfn and hands a non-null result to Module1.bqi, with or without a source color,
 * then stores what bqi returns. If bqi throws, the block goes back through Module1.dfm before the
 * exception is rethrown. Every query and setter then forwards m_pColor to a Module1 routine.
 * Dispose(true) reaches ReleaseNative through DisposeManaged, while Dispose(false) calls it
 * directly.
 */
using System;
using System.Drawing;
using BRAVATEC;


namespace DalreLor
{
    public partial class Color : System.IDisposable
    {
        /// <summary>
        /// Set only by the constructors; no other method assigns it.
        /// </summary>
        private unsafe CBravatecColor* m_pColor;

        public unsafe Color(CBravatecColor* that)
        {
            // Cleared first, so the field holds null until the final assignment succeeds.
            this.m_pColor = (CBravatecColor*)0;
            CBravatecColor* memory = (CBravatecColor*)Module1.dfn(72uL);
            CBravatecColor* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecColor*)0;
                }
                else
                {
                    created = Module1.bqi(memory, that);
                }
            }
            catch
            {
                // Only the raw block is handed back here, since bqi produced no result to keep;
                // the bare throw rethrows the original exception with its stack trace.
                Module1.dfm(memory);
                throw;
            }
            this.m_pColor = created;
        }

        public unsafe Color(Color that)
        {
            this.m_pColor = (CBravatecColor*)0;
            CBravatecColor* created;
            // A null source does not throw; it builds the same default state as the parameterless
            // constructor, through bqi without a source.
            if (that != null)
            {
                CBravatecColor* memory = (CBravatecColor*)Module1.dfn(72uL);
                try
                {
                    if (memory == null)
                    {
                        created = (CBravatecColor*)0;
                    }
                    else
                    {
                        CBravatecColor* source = that.m_pColor;
                        // bqi receives the fresh block together with the other wrapper's pointer
                        // as its source.
                        created = Module1.bqi(memory, source);
                    }
                }
                catch
                {
                    Module1.dfm(memory);
                    throw;
                }
            }
            else
            {
                CBravatecColor* memory = (CBravatecColor*)Module1.dfn(72uL);
                try
                {
                    if (memory == null)
                    {
                        created = (CBravatecColor*)0;
                    }
                    else
                    {
                        created = Module1.bqi(memory);
                    }
                }
                catch
                {
                    Module1.dfm(memory);
                    throw;
                }
            }
            this.m_pColor = created;
        }

        public unsafe Color()
        {
            this.m_pColor = (CBravatecColor*)0;
            CBravatecColor* memory = (CBravatecColor*)Module1.dfn(72uL);
            CBravatecColor* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecColor*)0;
                }
                else
                {
                    created = Module1.bqi(memory);
                }
            }
            catch
            {
                Module1.dfm(memory);
                throw;
            }
            this.m_pColor = created;
        }

        public override unsafe bool Equals(object that)
        {
            if (that == null)
            {
                return false;
            }
            if (that == this)
            {
                return true;
            }
            if (that.GetType() != base.GetType())
            {
                return false;
            }
            // Reference equality returns true early. A different runtime type returns false before
            // Module1.edg compares the two native colors, and this includes a subclass compared
            // with its base.
            return Module1.edg(this.m_pColor, ((Color)that).m_pColor);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public unsafe CBravatecColor* op_Implicit()
        {
            // Returns the wrapped pointer itself, so native code sees the same object this
            // instance holds.
            return this.m_pColor;
        }

        public unsafe bool isByACI()
        {
            return Module1.edt(this.m_pColor);
        }

        public unsafe bool isByLayer()
        {
            return Module1.eds(this.m_pColor);
        }

        public unsafe bool isByBlock()
        {
            return Module1.edr(this.m_pColor);
        }

        public unsafe bool isByColor()
        {
            return Module1.edq(this.m_pColor);
        }

        public unsafe void setColorIndex(int aci)
        {
            // The int is narrowed to Int16, so values outside -32768..32767 wrap; for example,
            // 70000 becomes 4464.
            Module1.dfi(this.m_pColor, (System.Int16)aci);
        }

        public unsafe void setOleColor(int color)
        {
            // The int is reinterpreted as uint, so -1 arrives as 0xFFFFFFFF.
            Module1.edp(this.m_pColor, (uint)color);
        }

        public unsafe void setColor(int color)
        {
            // Same uint reinterpretation as setOleColor; a negative int arrives as a large
            // unsigned value.
            Module1.edo(this.m_pColor, (uint)color);
        }

        public unsafe System.Int16 colorIndex()
        {
            return Module1.edn(this.m_pColor);
        }

        public unsafe int oleColor()
        {
            return (int)Module1.edm(this.m_pColor);
        }

        public unsafe int color()
        {
            return (int)Module1.edl(this.m_pColor);
        }

        public unsafe void invert()
        {
            Module1.edh(this.m_pColor);
        }

        public unsafe System.Drawing.Color asColor()
        {
            // Built from the same three channel calls as Red, Green and Blue. FromArgb with three
            // arguments sets alpha to 255.
            return System.Drawing.Color.FromArgb(Module1.edi(this.m_pColor), Module1.edj(this.m_pColor), Module1.edk(this.m_pColor));
        }

        /// <summary>
        /// Uses the same native calls as colorIndex() and setColorIndex, but the setter takes an
        /// Int16 directly, so no narrowing happens here.
        /// </summary>
        public unsafe System.Int16 ColorIndex
        {
            get
            {
                return Module1.edn(this.m_pColor);
            }
            set
            {
                Module1.dfi(this.m_pColor, value);
            }
        }

        public unsafe byte Red
        {
            get
            {
                return Module1.edi(this.m_pColor);
            }
            set
            {
                // eig always takes all three channels, so the setter reads the current green and
                // blue first. For example, with (200, 50, 30), setting Red = 10 passes (10, 50,
                // 30).
                Module1.eig(this.m_pColor, value, Module1.edj(this.m_pColor), Module1.edk(this.m_pColor));
            }
        }

        public unsafe byte Green
        {
            get
            {
                return Module1.edj(this.m_pColor);
            }
            set
            {
                // Keeps red and blue by reading them back first; with (200, 50, 30), setting Green
                // = 10 passes (200, 10, 30).
                Module1.eig(this.m_pColor, Module1.edi(this.m_pColor), value, Module1.edk(this.m_pColor));
            }
        }

        public unsafe byte Blue
        {
            get
            {
                return Module1.edk(this.m_pColor);
            }
            set
            {
                // Keeps red and green by reading them back before eig gets the new blue.
                Module1.eig(this.m_pColor, Module1.edi(this.m_pColor), Module1.edj(this.m_pColor), value);
            }
        }

        private void DisposeManaged()
        {
            this.ReleaseNative();
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) skips DisposeManaged and calls ReleaseNative directly; both paths end
            // in ReleaseNative.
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
            // Tells the GC not to finalize this object, since the release has already run.
            System.GC.SuppressFinalize(this);
        }
    }
}
