/*
 * Read-only record of one bar: its id, axis, definition and parts, exactly as passed to the
 * constructor and with no checks.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Interfaces;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    public class LogiBar : ILogiBar
    {
        public LogiBar( Guid guid, Axis axis, IBarDefinition barDefinition, List<ILogiBarPart> barParts)
        {
            _Guid = guid;
            _Axis = axis;
            _BarDefinition = barDefinition;
            _BarParts = barParts;
        }

        public Guid Guid
        {
            get { return _Guid; }
        }

        public Axis Axis
        {
            get { return _Axis; }
        }

        public IBarDefinition BarDefinition
        {
            get { return _BarDefinition; }
        }

        /// <summary>
        /// Returns the same list the constructor received, so changes by the caller or a reader
        /// show up on both sides.
        /// </summary>
        public List<ILogiBarPart> BarParts
        {
            get { return _BarParts; }
        }

        #region "Private Fields"

        Guid _Guid;
        Axis _Axis;
        IBarDefinition _BarDefinition;
        List<ILogiBarPart> _BarParts;

        #endregion
    }
}
