/*
 * Presents the cut parameters of several cut classes as one set of editable values. InitFrom fills
 * the shared Params dictionary with one PartCutParams per cut class, and every property reads and
 * writes through that dictionary. Each getter returns the value only when all entries agree.
 * Otherwise, or when there are no entries, it returns null, except Offset, which returns
 * Millimeter.Different on a mismatch. Each setter writes one value into every entry, so editing
 * here changes the per-class objects that GetParams returned.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.CommandVMs.CutBar
{
    /// <summary>
    /// Общие параметры резки для нескольких деталей
    /// </summary>
    public class PartCutParamsVM
    {
        /// <summary>
        /// Тип резки
        /// </summary>
        public BarCutKind? Kind
        {
            get
            {
                // With no entries there is no common kind, so the editor shows an empty value.
                if (Params.Count == 0)
                    return null;

                // The first entry in enumeration order is the reference. For kinds A, A, B the
                // loop meets B and returns null.
                var firstKind = Params.First().Value.Kind;

                foreach (var part in Params)
                {
                    if (part.Value.Kind != firstKind)
                        return null;
                }

                return firstKind;
            }
            set
            {
                // A cleared selection resets every class to AUTO rather than leaving the entries
                // unchanged.
                if (value == null)
                    value = BarCutKind.AUTO;

                foreach (var part in Params)
                {
                    part.Value.Kind = value.Value;
                }
            }
        }

        /// <summary>
        /// Загрузить параметры из <paramref name="cutParams"/>
        /// </summary>
        /// <param name="cutParams">Загружаемые параметры</param>
        /// <param name="cutClasses">Классы резов</param>
        internal void InitFrom(BarCutParams cutParams, ICollection<CutClassData> cutClasses)
        {
            // Clearing comes before the null check, so initialising with null input leaves Params
            // empty and every getter reports no value.
            Params.Clear();

            if (cutParams == null || cutClasses == null)
                return;

            foreach (var c in cutClasses)
            {
                // Dictionary.Add throws ArgumentException if cutClasses holds the same class
                // twice, so the classes must be distinct.
                Params.Add(c, cutParams.GetParams(c));
            }
        }

        /// <summary>
        /// Типы резки
        /// </summary>
        public HashSet<BarCutKind> Kinds
        {
            get
            {
                // The set collapses repeated kinds, so classes with kinds A, A, B yield {A, B},
                // which shows every kind in use even when Kind returns null.
                var kinds = new HashSet<BarCutKind>();

                if (Params.Count == 0)
                    return kinds;

                foreach (var part in Params)
                {
                    kinds.Add(part.Value.Kind);
                }

                return kinds;
            }
        }

        /// <summary>
        /// Сдвиг
        /// </summary>
        public Millimeter Offset
        {
            get
            {
                // Null means no entry has been read yet. With no entries it is returned as is.
                Millimeter offset = null;
                foreach (var part in Params)
                {
                    if (offset == null)
                    {
                        offset = part.Value.Offset;
                    }
                    else
                    {
                        // The comparison runs only after the first offset is taken. Any later
                        // offset that differs ends the loop at once.
                        if (offset != part.Value.Offset)
                        {
                            // A distinct marker is used instead of null, because null already
                            // means there are no entries.
                            return Millimeter.Different;
                        }
                    }
                }
                return offset;
            }
            set
            {
                // The value, including null or Different, is assigned unchanged to every class.
                foreach (var part in Params)
                {
                    part.Value.Offset = value;
                }
            }
        }

        /// <summary>
        /// Режим автоматической резки
        /// </summary>
        public PartCutParams.Mode? Mod
        {
            get
            {
                // A null start marks that no entry has been read. After the loop it stays null
                // only when Params is empty.
                PartCutParams.Mode? mod = null;
                foreach (var part in Params)
                {
                    if (mod == null)
                    {
                        mod = part.Value.Mod;
                    }
                    else
                    {
                        // The first mismatch returns null, so the caller cannot tell mixed modes
                        // from an empty collection.
                        if (mod != part.Value.Mod)
                        {
                            return null;
                        }
                    }
                }
                return mod;
            }
            set
            {
                // A cleared mode is stored as BASIC for all classes.
                if (value == null)
                    value = PartCutParams.Mode.BASIC;

                foreach (var part in Params)
                {
                    part.Value.Mod = value.Value;
                }
            }
        }

        /// <summary>
        /// Резка припуска
        /// </summary>
        public bool? IsShadow
        {
            get
            {
                // The same first-value-then-compare scheme as Mod: null for no entries or for
                // mixed flags.
                bool? isShadow = null;

                foreach (var part in Params)
                {
                    if (isShadow == null)
                    {
                        isShadow = part.Value.IsShadow;
                    }
                    else if (isShadow != part.Value.IsShadow)
                    {
                        return null;
                    }
                }

                return isShadow;
            }
            set
            {
                // A cleared checkbox turns allowance cutting on for every class rather than off.
                if (value == null)
                    value = true;

                foreach (var part in Params)
                {
                    part.Value.IsShadow = value.Value;
                }
            }
        }

        /// <summary>
        /// Подрез припуска отрезается ортогонально
        /// </summary>
        public bool? IsFirstCutOthogonal
        {
            get
            {
                bool? value = null;

                foreach (var part in Params)
                {
                    if (value == null)
                    {
                        value = part.Value.IsFirstCutOthogonal;
                    }
                    else if (value != part.Value.IsFirstCutOthogonal)
                    {
                        return null;
                    }
                }

                return value;
            }
            set
            {
                // Null is written as true, as with IsShadow.
                if (value == null)
                    value = true;

                foreach (var part in Params)
                {
                    part.Value.IsFirstCutOthogonal = value.Value;
                }
            }
        }

        /// <summary>
        /// Резать внахлест
        /// </summary>
        public bool? Mutual
        {
            get
            {
                // Unlike the other flags, this getter compares every entry against the first,
                // including the first itself.
                if (Params == null || Params.Count == 0)
                    return null;

                var first = Params.First();
                var mode = first.Value.IsMutual;

                foreach (var part in Params)
                {
                    if (mode != part.Value.IsMutual)
                        return null;
                }

                return mode;
            }
            set
            {
                // A null value leaves every class unchanged, whereas the other nullable setters
                // replace null with a default.
                if (value != null)
                {
                    foreach (var part in Params)
                    {
                        part.Value.IsMutual = value.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Все параметры резки для разных классов
        /// </summary>
        internal Dictionary<CutClassData, PartCutParams> Params { get; } = new Dictionary<CutClassData, PartCutParams>();
    }
}
