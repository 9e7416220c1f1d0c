/*
 * Static helpers on the partial Main class. Most of them either forward to native Module1 routines
 * or call a fuller overload of the same name with default arguments filled in. Native data reaches
 * Module1 through DataItem.m_pItem and comes back wrapped in a new DataItem, and a null native
 * pointer becomes a null result. The rest are small managed helpers: bit masks on flag words, list
 * insertion that skips duplicates, in-place array rotation, bulge and angle conversion, and a
 * type-based dispatch over configuration lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DalreLor
{
	public partial class Main
	{
		public static int kRegOptionNonVolatile = 0;

		public static int kRegOptionVolatile = 1;

		public static int kRegRead = 131097;

		public static int kRegWrite = 131078;

		/// <summary>
		/// Component indices: X, Y and Z take 0 to 2 in coordinate order, and T follows them with
		/// 3.
		/// </summary>
		public static int ComponentT = 3;

		public static int ComponentX = 0;

		public static int ComponentY = 1;

		public static int ComponentZ = 2;

		public unsafe static bool bravatecRtoS(ref string res, double val, lFormat fmt, int prec)
		{
			return bravatecRtoS(ref res, val, fmt, prec, false);
		}

		public unsafe static Ename dictObj(string[] keyl)
		{
			return dictObj(keyl, true);
		}

		public unsafe static bool fileDir(ref string[] lst, string mask)
		{
			return fileDir(ref lst, mask, 0);
		}

		public unsafe static string msgGet(string key)
		{
			return msgGet(key, null, null);
		}

		public unsafe static string msgGet(string key, string def)
		{
			return msgGet(key, def, null);
		}

		/// <summary>
		/// Two nulls match and a single null fails. Otherwise both native items must be non-null
		/// and pass bravatec_data_isValid before their lkey values are compared in exact match
		/// mode; any invalid item yields false.
		/// </summary>
		public unsafe static bool lstAssocEqual(DataItem data1, DataItem data2)
		{
			bool firstIsNull = data1 == null;
			if (firstIsNull)
			{
				bool secondIsSet = data2 != null;
				if (secondIsSet)
				{
					return false;
				}
				return true;
			}
			bool bothSet = data2 != null;
			if (bothSet)
			{
				CBravatecDataItem* ptr = data1.m_pItem;
				CBravatecDataItem* ptr2 = data2.m_pItem;
				bool flag = (ptr != null && Module1.bravatec_data_isValid(ptr) && ptr2 != null && Module1.bravatec_data_isValid(ptr2)) ? true : false;
				bool result;
				if (!flag)
				{
					result = false;
				}
				else
				{
					result = Module1.bravatec_dtype_cmp(Module1.bravatec_data_lkey(ptr), Module1.bravatec_data_lkey(ptr2), CBravatecDataDir.MatchMode.kExact);
				}
				return result;
			}
			return false;
		}

		/// <summary>
		/// Both enums are cast to their Bravatec counterparts by numeric value, so each pair of
		/// enums must share the same underlying numbers.
		/// </summary>
		public static int precision(int prec, lUnit unit, lFormat format)
		{
			return Module1.bravatec_precision(prec, (Bravatec.lUnit)unit, (Bravatec.lFormat)format);
		}

		public static lUnit acadUnitGet()
		{
			return (lUnit)Module1.bravatec_acad_unitGet();
		}

		/// <summary>
		/// Reads the drawing unit. When it is 0, millimeters are written back to the native side
		/// before returning, so later reads see a set unit.
		/// </summary>
		public static lUnit acad_insunit()
		{
			lUnit num = (lUnit)Module1.bravatec_acad_unitGet();
			bool isUnset = num == 0;
			if (isUnset)
			{
				num = lUnit.kUnitsMillimeters;
				Module1.bravatec_acad_unitSet(Bravatec.lUnit.kUnitsMillimeters);
			}
			return num;
		}

		public unsafe static string[] acadUnits()
		{
			string[] result = null;
			// result starts as null and is filled through ReadStringArray from the native unit
			// list, which is requested with argument 0L.
			Module1.ReadStringArray(ref result, Module1.bravatec_acad_unitList(0L));
			return result;
		}

		public static bool acad_unit_imperial(lUnit unit)
		{
			return Module1.bravatec_acad_unit_imperial((Bravatec.lUnit)unit);
		}

		public static bool acad_unit4_scale(double val, double prec, ref double res)
		{
			double result = Module1.bravatec_acad_unit4_scale(val, prec);
			// double.MaxValue is the native failure marker. res is written only on success, so on
			// false the caller keeps its earlier value.
			if (result == double.MaxValue)
			{
				return false;
			}
			res = result;
			return true;
		}

		public unsafe static string acad_unit_sh(lUnit n)
		{
			// A null native char pointer becomes a null string; otherwise the text is copied up to
			// its terminating zero.
			char* ptr = Module1.bravatec_acad_unit_sh((Bravatec.lUnit)n);
			if (ptr == null)
			{
				return null;
			}
			return new string(ptr);
		}

		/// <summary>
		/// Maps one dimension-style variable name to its getter. Names are matched
		/// case-sensitively, and color codes are wrapped in Color. An unknown name, or a null style
		/// from acad_dimstyle_get, gives null.
		/// </summary>
		public static object acadDimstyleGet(string dimstyle, string var, bool overwrite)
		{
			DimensionStyle dimensionStyle = acad_dimstyle_get(dimstyle, overwrite);
			object result = null;
			bool flag = dimensionStyle != null;
			if (flag)
			{
				if (var == "DIMTXT")
				{
					result = dimensionStyle.dimtxt();
				}
				else
				{
					if (var == "DIMASZ")
					{
						result = dimensionStyle.dimasz();
					}
					else
					{
						if (var == "DIMCLRT")
						{
							result = new Color(dimensionStyle.dimclrt());
						}
						else
						{
							if (var == "DIMCLRD")
							{
								result = new Color(dimensionStyle.dimclrd());
							}
							else
							{
								if (var == "DIMGAP")
								{
									result = dimensionStyle.dimgap();
								}
								else
								{
									if (var == "DIMLDRBLK")
									{
										result = dimensionStyle.LeaderBlockName();
									}
									else
									{
										if (var == "DIMTXSTY")
										{
											result = dimensionStyle.dimtxsty();
										}
										else
										{
											if (var == "DIMTFILL")
											{
												result = dimensionStyle.dimtfill();
											}
											else
											{
												if (var == "DIMTFILLCLR")
												{
													result = new Color(dimensionStyle.dimtfillclr());
												}
												else
												{
													if (var == "DIMSCALE")
													{
														result = dimensionStyle.dimscale();
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		public unsafe static int acadTruecolorDlg(ref Color color)
		{
			return acadTruecolorDlg(ref color, false);
		}

		/// <summary>
		/// Clears every bit set in the mask bit; for flag 0b1011 and bit 0b0010 the result is
		/// 0b1001.
		/// </summary>
		public static void delBits(ref uint flag, int bit)
		{
			flag &= ~(uint)bit;
		}

		public static void delBits(ref int flag, int bit)
		{
			flag &= ~bit;
		}

		/// <summary>
		/// Sets the mask bits with OR. bit is a mask, not a position, so passing 4 sets the third
		/// bit.
		/// </summary>
		public static void setBits(ref uint flag, int bit)
		{
			flag |= (uint)bit;
		}

		public static void setBits(ref int flag, int bit)
		{
			flag |= bit;
		}

		/// <summary>
		/// Dispatches on the runtime type of the incoming val: string, int and double each go to
		/// the matching typed overload, and val is replaced only on success. Any other type, or a
		/// null key or val, returns false. A caller must therefore pre-seed val with a value of the
		/// wanted type, for example 0.0 to read a double.
		/// </summary>
		public static bool cfgGet(object key, ref object val)
		{
			bool result = default(bool);
			bool flag = key != null && val != null;
			if (flag)
			{
				bool flag2 = false;
				bool flag3 = val.GetType() == typeof(string);
				string val2;
				if (flag3)
				{
					val2 = null;
					flag2 = cfgGet(key, ref val2);
					if (flag2)
					{
						val = val2;
					}
				}
				else
				{
					bool flag5 = val.GetType() == typeof(int);
					int val3 = 0;
					if (flag5)
					{
						flag2 = cfgGet(key, ref val3);
						if (flag2)
						{
							val = val3;
						}
					}
					else
					{
						bool flag7 = val.GetType() == typeof(double);
						double val4 = 0.0;
						if (flag7)
						{
							flag2 = cfgGet(key, ref val4);
							if (flag2)
							{
								val = val4;
							}
						}
					}
				}
				result = flag2;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// val is left untouched when the key is not found, so a null nullable stays null.
		/// </summary>
		public static bool cfgGet(object key, ref int? val)
		{
			int num = 0;
			bool found = cfgGet(key, ref num);
			if (found)
			{
				val = num;
			}
			return found;
		}

		public static bool cfgGet(object key, ref double? val)
		{
			double num = 0.0;
			bool found = cfgGet(key, ref num);
			if (found)
			{
				val = num;
			}
			return found;
		}

		public unsafe static bool editObj(ref Ename obj, string type)
		{
			return editObj(ref obj, type, true);
		}

		public static void lib_dwg_purge()
		{
			lib_dwg_purge(null);
		}

		public unsafe static ArrayList gVlExtmax(VertexArray vl)
		{
			return gVlExtmax(vl, 0.0);
		}

		public unsafe static ArrayList gVllExtmax(Vertex2Array vll)
		{
			return gVllExtmax(vll, 0.0);
		}

		/// <summary>
		/// Appends item at the end only when the list exists, item is non-null, and Contains (which
		/// uses Equals) finds no equal entry.
		/// </summary>
		public static void appendUniq(ref ArrayList arr, object item)
		{
			ArrayList arrayList = arr;
			bool flag = arrayList != null && item != null && !arrayList.Contains(item);
			if (flag)
			{
				arr.Add(item);
			}
		}

		/// <summary>
		/// Same guard as appendUniq, but inserts at index 0 and shifts the existing entries.
		/// </summary>
		public static void consUniq(ref ArrayList arr, object item)
		{
			ArrayList arrayList = arr;
			bool flag = arrayList != null && item != null && !arrayList.Contains(item);
			if (flag)
			{
				arr.Insert(0, item);
			}
		}

		/// <summary>
		/// Rotates the array left by i in place: for non-negative i, element k takes the old
		/// element (k + i) mod length. For [a, b, c] and i = 1 the result is [b, c, a], and i = 4
		/// gives the same. Arrays shorter than two, or i of 0, return false unchanged.
		/// </summary>
		public static bool lstRot(ref double[] lst, int i)
		{
			double[] array = lst;
			int num = array.Length;
			int num2 = num;
			bool flag = num2 >= 2 && i != 0;
			bool result;
			if (flag)
			{
				// The snapshot is needed because writing lst in place would overwrite values still
				// to be read.
				double[] array2 = new double[num];
				array.CopyTo(array2, 0);
				int num3 = 0;
				bool flag2 = num3 < num2;
				if (flag2)
				{
					array = lst;
					while (true)
					{
						array[num3] = array2[(num3 + i) % num2];
						int num4 = num3 + 1;
						num3 = num4;
						bool flag3 = num4 >= num2;
						if (flag3)
						{
							break;
						}
					}
				}
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public static double disTance(Point3d p1, Point3d p2)
		{
			return p1.distanceTo(p2);
		}

		public unsafe static Vertex3Array gVllRegions(Vertex2Array vll, bool filterInvalid)
		{
			return gVllRegions(vll, filterInvalid, 0);
		}

		public unsafe static Vertex2Array gVlPunch(VertexArray vl1, VertexArray vl)
		{
			return gVlPunch(vl1, vl, false);
		}

		public unsafe static VertexArray gVlNormal(VertexArray vl)
		{
			return gVlNormal(vl, false);
		}

		public unsafe static Vertex2Array gVlPunchReg(VertexArray vl, Vertex2Array vll)
		{
			return gVlPunchReg(vl, vll, false);
		}

		public unsafe static Vertex2Array gVlThick(VertexArray vl, double d)
		{
			return gVlThick(vl, d, true);
		}

		public unsafe static ArrayList gPlExtmax(Point3dArray pl)
		{
			return gPlExtmax(pl, 0.0);
		}

		/// <summary>
		/// Converts an included angle in radians to a bulge, tan(a/4); an angle of pi gives bulge
		/// 1.
		/// </summary>
		public unsafe static double gAngBulg(double a)
		{
			return Math.Tan(a * 0.25);
		}

		/// <summary>
		/// Inverse of gAngBulg, 4 * atan(bulge), so bulge 1 gives pi.
		/// </summary>
		public unsafe static double gBulgAng(double a)
		{
			return Math.Atan(a) * 4.0;
		}

		public unsafe static double gAng(double a)
		{
			return Module1.bravatec_ang(a);
		}

		public static int gVxOktant(Vertex vx)
		{
			// Octant of the angle from the vertex's start point to its end point, as computed by
			// the native routine.
			return Module1.bravatec_oktant(angle(vx.StartPoint, vx.EndPoint));
		}

		public static int gOktant(double w)
		{
			return Module1.bravatec_oktant(w);
		}

		public static double gSecLen(double r, double a)
		{
			return Module1.bravatec_insect(r, a);
		}

		public static double gRad(double ang)
		{
			return Module1.bravatec_rad(ang);
		}

		public static double gDeg(double ang)
		{
			return Module1.bravatec_deg(ang);
		}

		public static bool text_to_regl(DataItem obj, ref Vertex3Array regl)
		{
			return text_to_regl(obj, ref regl, 20.0);
		}

		public static void barWorkshopLabelGen()
		{
			Module1.bar_workshop_label_gen();
		}

		public static void panelWorkshopLabelGen()
		{
			Module1.panel_workshop_label_gen();
		}

		/// <summary>
		/// A null pGen returns false without a native call; otherwise generation runs with reset
		/// mode ALL.
		/// </summary>
		public unsafe static bool objGen(ref DataItem pGen)
		{
			DataItem dataItem = pGen;
			return dataItem != null && Module1.bravatec_obj_gen(dataItem.m_pItem, BRAVATEC.GenReset.ALL);
		}

		public unsafe static bool objGen(ref DataItem pGen, int reset)
		{
			DataItem dataItem = pGen;
			return dataItem != null && Module1.bravatec_obj_gen(dataItem.m_pItem, (BRAVATEC.GenReset)reset);
		}

		public unsafe static bool objGenReduce(ref DataItem pGen)
		{
			DataItem dataItem = pGen;
			// Passes reduce value 3, where objGenReduce1 passes 1; the two calls differ only in
			// that argument.
			return dataItem != null && Module1.bravatec_obj_gen_reduce(dataItem.m_pItem, 3u);
		}

		public unsafe static bool objGenReduce1(ref DataItem pGen)
		{
			DataItem dataItem = pGen;
			return dataItem != null && Module1.bravatec_obj_gen_reduce(dataItem.m_pItem, 1u);
		}

		public unsafe static bool objTxtGen(ref string[] res, DataItem pGen, Enum lunits, bool full)
		{
			return objTxtGen(ref res, pGen, lunits, full, null);
		}

		public unsafe static bool objTxtGen(ref string[] res, DataItem pGen, Enum lunits)
		{
			return objTxtGen(ref res, pGen, lunits, false, null);
		}

		/// <summary>
		/// Defaults to decimal number format and non-full output.
		/// </summary>
		public unsafe static bool objTxtGen(ref string[] res, DataItem pGen)
		{
			return objTxtGen(ref res, pGen, lFormat.kDecimal, false, null);
		}

		public static string objTypeLabel(string typ)
		{
			return objTypeLabel(typ, "-1");
		}

		public unsafe static bool objOrderExtChk(DataItem pGen)
		{
			return pGen != null && Module1.obj_order_ext_chk(pGen.m_pItem);
		}

		public static string matBez(string mat)
		{
			return matBez(mat, "-1");
		}

		public unsafe static bool ateRefSearch(ref DataItem refData, string type)
		{
			return ateRefSearch(ref refData, type, false);
		}

		public unsafe static Dictionary<string, Ename> libDwgObjects(string libtype)
		{
			return libDwgObjects(libtype, null);
		}

		/// <summary>
		/// The init routines here share one pattern: a null native item gives null, otherwise the
		/// pointer is passed through bravatec_item and wrapped in a new DataItem.
		/// </summary>
		public unsafe static DataItem axisInit()
		{
			CBravatecDataItem* ptr = Module1.axis_init();
			DataItem result;
			if (ptr == null)
			{
				result = null;
			}
			else
			{
				result = new DataItem(Module1.bravatec_item(ptr));
			}
			return result;
		}

		public unsafe static bool barExchgp(DtaFilePointer pObjFp)
		{
			return pObjFp != null && Module1.bar_exchgp(pObjFp.m_pFilePtr);
		}

		public unsafe static DataItem hzBlInit()
		{
			CBravatecDataItem* ptr = Module1.hz_bl_init();
			DataItem result;
			if (ptr == null)
			{
				result = null;
			}
			else
			{
				result = new DataItem(Module1.bravatec_item(ptr));
			}
			return result;
		}

		public unsafe static DataItem dmInit()
		{
			CBravatecDataItem* ptr = Module1.dm_init();
			DataItem result;
			if (ptr == null)
			{
				result = null;
			}
			else
			{
				result = new DataItem(Module1.bravatec_item(ptr));
			}
			return result;
		}

		public unsafe static DataItem hzDiInit()
		{
			CBravatecDataItem* ptr = Module1.hz_Di_init();
			DataItem result;
			if (ptr == null)
			{
				result = null;
			}
			else
			{
				result = new DataItem(Module1.bravatec_item(ptr));
			}
			return result;
		}

		public static bool frontInit()
		{
			return Module1.front_init();
		}

		public static void dlOutlInit()
		{
			Module1.dl_outl_init();
		}

		public unsafe static DataItem shellInit()
		{
			CBravatecDataItem* ptr = Module1.shell_init();
			DataItem result;
			if (ptr == null)
			{
				result = null;
			}
			else
			{
				result = new DataItem(Module1.bravatec_item(ptr));
			}
			return result;
		}

		public static void tableInitCfg()
		{
			Module1.table_init_cfg();
		}

		public unsafe static Ename obj_make(DataItem Gen, Matrix3d Matrix)
		{
			return obj_make(Gen, Matrix, null);
		}
	}
}
