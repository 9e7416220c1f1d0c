/*
 * A plain holder for material settings: six PropMode flags, text fields, edge and bottom-text
 * arrays, omega values, number-format fields and a DataItem named phys.
 */
using System;
using BRAVATEC;

namespace DalreLor
{
    public class MatProp : System.IDisposable
    {
        public PropMode is_phys;

        public PropMode is_edge;

        public PropMode is_hatch;

        public PropMode is_lay;

        public PropMode is_omega;

        public PropMode is_form;

        public string name;

        public string top;

        public string label;

        public string[] edge;

        public string[] BottomText;

        public double[] omega;

        public DataItem phys;

        public int dec;

        public int adec;

        public int dimzin;

        public int dimazin;

        public double rnd;

        public double arnd;


        public MatProp()
        {
            // phys is the only field given a value at construction, so it starts as an empty
            // DataItem rather than null; every other field keeps its default.
            this.phys = new DataItem();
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

        /// <summary>
        /// DisposeManaged is empty, so this call only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
