/*
 * A plain holder of public fields with no native pointer, so disposal does nothing beyond
 * suppressing finalization.
 */
using System;
using BRAVATEC;

namespace DalreLor
{
    public class EdgeTab : System.IDisposable
    {
        public double radius;

        public double qbd;

        public lUnit unit;

        public string name;

        public string label;

        public string vers;

        public string ang_mode;

        /// <summary>
        /// A jagged array: each row is its own double[], rows may differ in length, and the field
        /// starts as null.
        /// </summary>
        public double[][] edge;


        public EdgeTab()
        {
        }

        private void DisposeManaged()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
