/*
 * Adds typed Get and Set extensions to IGenData that store double collections, edge ID
 * collections, matrices, points, vectors and planar surfaces as byte arrays under a string key.
 * Every getter goes through ReadData and every setter through WriteData. These wrap the stored
 * bytes in a BinaryReader, or fill a BinaryWriter, and leave the actual encoding to
 * BinaryDataFactory. Errors are logged and never rethrown: a failed read yields the caller's
 * default, and a failed serialization stores nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalreLor;
using PRIBEREN.NetMath;

///<summary>METHODS FOR GENERAL DATA
///Expantion methods for IGenData
///</summary>
namespace PRIBEREN.Model
{
    public static class GenDataExtension
    {
        /// <summary>
        /// Returns null when no bytes are stored under the key, and ReadData turns that into its
        /// default value.
        /// </summary>
        private static BinaryReader CreateReader(IGenData gen, string key)
        {
            byte[] bytes = gen.Get(key);
            if (bytes == null) return null;
            return new BinaryReader(new MemoryStream(bytes));
        }

        /// <summary>
        /// Both a missing key and any exception from readFunction give defaultValue, and the
        /// exception is logged first. A truncated byte array therefore reads as the default instead
        /// of failing the caller.
        /// </summary>
        private static T ReadData<T>(IGenData gen, string key, Func<BinaryReader, T> readFunction, T defaultValue)
        {
            try
            {
                BinaryReader reader = CreateReader(gen, key);
                if (reader == null) return defaultValue;
                return readFunction(reader);
            }
            catch(Exception ex)
            {
                ExceptionLogger.logException(ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// The whole value is serialized into memory before gen.Set runs, so an exception from
        /// writeFunction leaves nothing stored under the key. The exception is logged and
        /// swallowed.
        /// </summary>
        private static void WriteData<T>(IGenData gen, string key, T value, Action<BinaryWriter, T> writeFunction)
        {
            try
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writeFunction(writer, value);
                Byte[] bytes = stream.ToArray();
                gen.Set(key, bytes);
            }
            catch (Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
        }

        #region double
        /// <summary>
        /// There is no default parameter here: a missing or unreadable entry yields default(T),
        /// which is null when T is a class.
        /// </summary>
        public static T Get<T>(this IGenData gen, string key) where T : ICollection<double>, new()
        {
            return ReadData(gen, key, PRIBEREN.Model.Data.BinaryDataFactory.ReadDoubles<T>, default(T));
        }
        #endregion //double
        #region PanelEdgeID
        /// <summary>
        /// Reads a PanelEdgeID collection with the same missing-key and failure handling as the
        /// other getters.
        /// </summary>
        public static T Get<T>(this IGenData gen, string key, T defaultValue) where T : ICollection<PanelEdgeID>, new()
        {
            return ReadData(gen, key, PRIBEREN.Model.Data.BinaryDataFactory.ReadPanelEdgeIDs<T>, defaultValue);
        }
        #endregion //PanelEdgeID
        #region analytic
        /// <summary>
        /// Returns defaultValue, possibly null, when nothing readable is stored.
        /// </summary>
        public static Geometry.PlanarSurface Get(this IGenData gen, string key, Geometry.PlanarSurface defaultValue)
        {
            return ReadData(gen, key, PRIBEREN.Model.Data.BinaryDataFactory.ReadPlanarSurface, defaultValue);
        }
        #endregion //analytic
        #region Matrix2D
        public static Matrix2D Get(this IGenData gen, string key, Matrix2D defaultValue)
        {
            return ReadData(gen, key, PRIBEREN.Model.Data.BinaryDataFactory.ReadMatrix2D, defaultValue);
        }
        #endregion //Matrix2D
        #region Matrix3D
        public static Matrix3D Get(this IGenData gen, string key, Matrix3D defaultValue)
        {
            return ReadData(gen, key, PRIBEREN.Model.Data.BinaryDataFactory.ReadMatrix3D, defaultValue);
        }
        #endregion //Matrix3D
        #region Point2D
        public static Point2D Get(this IGenData gen, string key, Point2D defaultValue)
        {
            return ReadData(gen, key, PRIBEREN.Model.Data.BinaryDataFactory.ReadPoint2D, defaultValue);
        }
        #endregion //Point2D
        #region Vector2D
        public static Vector2D Get(this IGenData gen, string key, Vector2D defaultValue)
        {
            return ReadData(gen, key, PRIBEREN.Model.Data.BinaryDataFactory.ReadVector2D, defaultValue);
        }
        #endregion //Vector2D

        #region ICollection<double>
        public static void Set<T>(this IGenData gen, string key, T values) where T : class, ICollection<double>
        {
            WriteData(gen, key, values, PRIBEREN.Model.Data.BinaryDataFactory.Write);
        }
        #endregion
        #region ICollection<PanelEdgeID>
        public static void Set(this IGenData gen, string key, ICollection<PanelEdgeID> values)
        {
            WriteData(gen, key, values, PRIBEREN.Model.Data.BinaryDataFactory.Write);
        }
        #endregion
        #region matrix
        public static void Set(this IGenData gen, string key, Matrix2D value)
        {
            WriteData(gen, key, value, PRIBEREN.Model.Data.BinaryDataFactory.Write);
        }
        public static void Set(this IGenData gen, string key, Matrix3D value)
        {
            WriteData(gen, key, value, PRIBEREN.Model.Data.BinaryDataFactory.Write);
        }
        #endregion
        #region Point/Vector
        public static void Set(this IGenData gen, string key, Point2D value)
        {
            WriteData(gen, key, value, PRIBEREN.Model.Data.BinaryDataFactory.Write);
        }
        public static void Set(this IGenData gen, string key, Vector2D value)
        {
            WriteData(gen, key, value, PRIBEREN.Model.Data.BinaryDataFactory.Write);
        }
        #endregion
        #region analytic
        /// <summary>
        /// Accepts any IPlanarSurface, while the matching getter hands back a
        /// Geometry.PlanarSurface.
        /// </summary>
        public static void Set(this IGenData gen, string key, IPlanarSurface value)
        {
            WriteData(gen, key, value, PRIBEREN.Model.Data.BinaryDataFactory.Write);
        }
        #endregion
    }
}
