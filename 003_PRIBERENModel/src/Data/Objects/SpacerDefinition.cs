/*
 * Describes a spacer by width, height, material, item number and an optional chamfer whose corners
 * are chosen by a bit flag. HasChamfer, Chamfer and ChfFlag update one another through their
 * setters, so the order of assignments changes the result. The four corner properties read and
 * edit single bits of ChfFlag, and Chamfer is clamped to a third of the smaller side whenever it
 * is read.
 */
using PRIBEREN.Model.Data.Units;

using PRIBEREN.Model.Definitions.Properties;

using System;

namespace PRIBEREN.Model.Data.Objects
{
    public class SpacerDefinition : DefinitionObject
    {
        #region ctor

        public SpacerDefinition()
        { }

        public SpacerDefinition(Millimeter width, Millimeter height, bool hasChamfer, Millimeter chamfer,
            int chfFlag, string material, ProfileItemNumber itemNumber)
        {
            // Width and Height are set first, so a default chamfer from the HasChamfer setter uses
            // them. Example with hasChamfer true and chfFlag 0: the setter picks a default chamfer
            // and flag 0x0F, the passed chamfer then replaces it, and ChfFlag = 0 clears
            // HasChamfer and Chamfer again. A passed chamfer is rebuilt as a new Millimeter, and
            // null stays null.
            Width = width;
            Height = height;
            HasChamfer = hasChamfer;
            Chamfer = chamfer == null ? null : Millimeter.Create(chamfer.Value);
            ChfFlag = chfFlag;
            Material = material;
            ItemNumber = itemNumber;
        }
        #endregion

        #region public members
        public Millimeter Width { get; set; } = Millimeter.Create(30);

        public Millimeter Height { get; set; } = Millimeter.Create(30);

        public ProfileItemNumber ItemNumber { get; set; }

        public string Material { get; set; }

        bool _HasChamfer;
        public bool HasChamfer
        {
            get
            {
                return _HasChamfer;
            }
            set
            {
                if (HasChamfer != value)
                {
                    _HasChamfer = value;
                    if (HasChamfer)
                    {
                        // The default chamfer is min(1, min(Width, Height) / 3): 30 by 30 gives 1,
                        // and 2 by 30 gives 0.667. A zero flag becomes 0x0F, all four corners,
                        // while a flag that is already set is kept.
                        Chamfer = Millimeter.Create(Math.Min(1, Math.Min(Width.Value, Height.Value) / 3));
                        if (ChfFlag == 0)
                        {
                            ChfFlag = 0x0F;
                        }
                    }
                    else
                    {
                        Chamfer = null;
                    }
                }
            }
        }
        Millimeter _Chamfer;
        public Millimeter Chamfer
        {
            get
            {
                // Every read shrinks the stored chamfer to at most a third of the smaller side and
                // keeps the shrunken value. For example, 5 with width 12 and height 30 becomes 4
                // and stays 4 if the sizes grow later.
                if (HasChamfer &&  _Chamfer != null)
                {
                    _Chamfer = Millimeter.Create(Math.Min(_Chamfer.Value, Math.Min(Width.Value, Height.Value) / 3));
                }
                return _Chamfer;
            }
            set
            {
                if (_Chamfer != value)
                {
                    _Chamfer = value;
                }
            }
        }

        int _ChfFlag = 0;
        public int ChfFlag
        {
            get
            {
                return _ChfFlag;
            }
            set
            {
                if (_ChfFlag != value)
                {
                    _ChfFlag = value;
                    // A zero flag means no chamfered corner, so chamfering is switched off and the
                    // size dropped.
                    if (_ChfFlag == 0)
                    {
                        HasChamfer = false;
                        Chamfer = null;
                    }
                }
            }
        }
        /// <summary>
        /// Corner bits are 0x01 left up, 0x02 left down, 0x04 right down and 0x08 right up. All
        /// four getters report false while HasChamfer is off, whatever the bits hold.
        /// </summary>
        public bool IsLeftUp
        {
            get
            {
                if (!HasChamfer)
                {
                    return false;
                }
                return 0x01 == (ChfFlag & 0x01);
            }
            set
            {
                if (IsLeftUp != value)
                {
                    // Setting a corner only adds its bit and does not switch HasChamfer on.
                    // Clearing subtracts the bit, and clearing the last one leaves ChfFlag at 0,
                    // which turns chamfering off.
                    ChfFlag = value ? ChfFlag | 0x01 : (0x01 == (ChfFlag & 0x01) ? ChfFlag - 0x01 : ChfFlag);
                }
            }
        }

        public bool IsRightUp
        {
            get
            {
                if (!HasChamfer)
                {
                    return false;
                }
                return 0x08 == (ChfFlag & 0x08);
            }
            set
            {
                if (IsRightUp != value)
                {
                    ChfFlag = value ? ChfFlag | 0x08 : (0x08 == (ChfFlag & 0x08) ? ChfFlag - 0x08 : ChfFlag);
                }
            }
        }

        public bool IsLeftDown
        {
            get
            {
                if (!HasChamfer)
                {
                    return false;
                }
                return 0x02 == (ChfFlag & 0x02);
            }
            set
            {
                if (IsLeftDown != value)
                {
                    ChfFlag = value ? ChfFlag | 0x02 : (0x02 == (ChfFlag & 0x02) ? ChfFlag - 0x02 : ChfFlag);
                }
            }
        }

        public bool IsRightDown
        {
            get
            {
                if (!HasChamfer)
                {
                    return false;
                }
                return 0x04 == (ChfFlag & 0x04);
            }
            set
            {
                if (IsRightDown != value)
                {
                    ChfFlag = value ? ChfFlag | 0x04 : (0x04 == (ChfFlag & 0x04) ? ChfFlag - 0x04 : ChfFlag);
                }
            }
        }

        #endregion

        #region DefinitionObject Members

        /// <summary>
        /// Copy passes the clamped Chamfer through the constructor, so the copy runs through the
        /// same setter sequence as a new spacer.
        /// </summary>
        public override DefinitionObject Copy()
        {
            return new SpacerDefinition(Width, Height, HasChamfer, Chamfer, ChfFlag, Material, ItemNumber);
        }
        #endregion

    }
}
