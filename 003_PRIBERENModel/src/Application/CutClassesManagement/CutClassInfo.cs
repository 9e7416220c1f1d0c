/*
 * Pairs a cut class with its library type and gives the pair value equality, so equal pairs match
 * each other in hash-based collections.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Application.CutClassesManagement
{
    public class CutClassInfo
    {
        public CutClass CutClass { get; }
        public CutClassLibraryType LibraryType { get; }

        public CutClassInfo(in CutClass cutClass, in CutClassLibraryType libraryType)
        {
            CutClass = cutClass;
            LibraryType = libraryType;
        }

        public override bool Equals(object obj)
        {
            return obj is CutClassInfo info &&
                   EqualityComparer<CutClass>.Default.Equals(CutClass, info.CutClass) &&
                   LibraryType == info.LibraryType;
        }

        public override int GetHashCode()
        {
            // Mixes the two member hashes so that objects equal under Equals get equal hash codes.
            var hashCode = -1313969611;
            hashCode = hashCode * -1521134295 + EqualityComparer<CutClass>.Default.GetHashCode(CutClass);
            hashCode = hashCode * -1521134295 + LibraryType.GetHashCode();
            return hashCode;
        }
    }
}
