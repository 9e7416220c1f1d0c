/*
 * Holds a block's display name and internal name; Name can be set only within this assembly, while
 * InternalName is settable from anywhere.
 */
namespace PRIBEREN.Model.Libraries.BlockLibrary
{
    public class Block
    {
        public Block(string name, string internalName)
        {
            this.Name = name;
            this.InternalName = internalName;
        }

        #region Properties

        public string Name
        {
            get;
            internal set;
        }

        public string InternalName
        {
            get;
            set;
        }
        #endregion
    }
}
