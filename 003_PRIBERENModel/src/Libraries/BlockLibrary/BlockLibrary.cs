/*
 * Holds a list of blocks read either from a block library file or from configuration entries under
 * the *NORM_BLK* / DWG key, and records in Source which of the two it came from. Rename, delete,
 * purge and import branch on Source. Renames and deletes write to the file through BlkLib or to
 * the configuration through Main. Importing needs one library of each kind: a configuration
 * library imports from a file library, and a file library receives blocks exported from a
 * configuration library.
 */
using System;
using System.Collections.Generic;

namespace PRIBEREN.Model.Libraries.BlockLibrary
{
    using DalreLor;

    public class BlockLibrary
    {
        public string Libpath { get; private set; }
        public List<Block> Blocks { get; } = new List<Block>();
        /// <summary>
        /// Decides whether later operations touch the library file or the configuration.
        /// </summary>
        public Source Source { get; private set; }

        public void ReadBlocksBlkData(string libPath)
        {
            // Blocks read from a file get an empty internal name; HiddenImportBlock fills it in
            // later. New entries are appended to Blocks without clearing it.
            this.Libpath = libPath;
            BlkLib oBlkLib = new BlkLib();
            oBlkLib.Open(libPath, false);
            this.Source = Source.BlkData;
            foreach (var blockName in oBlkLib.GetBlockNames())
            {
                Block block = new Block(blockName, "");
                this.Blocks.Add(block);
            }
            oBlkLib.Close();
        }

        public void ReadBlocksCfg()
        {
            DataKey cdBlk = new DataKey("*NORM_BLK*", "DWG");
            object[] oaAlle = new object[0];
            object oKey = cdBlk;
            // cfgDir fills the array with the entry names below the *NORM_BLK* / DWG key.
            Main.cfgDir(oKey, ref oaAlle);
            this.Source = Source.Cfg;
            foreach (string s in oaAlle)
            {
                DataKey cdName = DataKey.concat(cdBlk, s);
                string sInternalName = null;
                Main.cfgGet(cdName, ref sInternalName);
                // Entries without a stored internal name are skipped.
                if (sInternalName != null)
                {
                    Block block = new Block(s, sInternalName);
                    this.Blocks.Add(block);
                }
            }
        }

        public Block CreateNewBlock(string internalBlockname)
        {
            string name = "Block";
            // Produces "Block", or "Block (2)", "Block (3)" and so on when that name is taken. The
            // configuration entry is written whatever the Source is.
            name = this.NameBlock(name, name);
            Main.cfgSet(new DataKey("*NORM_BLK*", "DWG", name), internalBlockname);
            Block block = new Block(name, internalBlockname);
            this.Blocks.Add(block);
            return block;
        }

        public bool RenameBlock(Block renameBlock, string rename)
        {
            if (!this.NameValid(rename))
            {
                return false;
            }
            if (!this.Blocks.Contains(renameBlock))
            {
                return false;
            }
            // In a file library, the block is renamed inside the file. In a configuration library,
            // the old key is set to null and the internal name is stored under the new key.
            if (this.Source == Source.BlkData)
            {
                BlkLib oBlkLib = new BlkLib();
                oBlkLib.Open(this.Libpath, true);
                oBlkLib.Rename(renameBlock.Name, rename);
                renameBlock.Name = rename;
                oBlkLib.Close();
                return true;
            }
            else if (this.Source == Source.Cfg)
            {
                Main.cfgSet(new DataKey("*NORM_BLK*", "DWG", renameBlock.Name), null);
                renameBlock.Name = rename;
                Main.cfgSet(new DataKey("*NORM_BLK*", "DWG", rename), renameBlock.InternalName);
                return true;
            }
            return false;
        }

        public bool IsNameUsed(string nameBlock)
        {
            foreach (Block block in Blocks)
            {
                // A block matches when its upper-cased name equals the argument or its name equals
                // it exactly.
                if (block.Name.ToUpper() == nameBlock)
                {
                    return true;
                }
                else if (block.Name == nameBlock)
                {
                    return true;
                }
            }
            return false;
        }

        public bool NameValid(string rename)
        {
            if (string.IsNullOrEmpty(rename))
            {
                return false;
            }
            if (rename.Contains("<") || rename.Contains(">") || rename.Contains("|"))
            {
                return false;
            }
            if (this.IsNameUsed(rename))
            {
                return false;
            }
            return true;
        }

        public string NameBlock(string nameBlock, string test)
        {
            if (!this.IsNameUsed(nameBlock))
            {
                return nameBlock;
            }
            // Each try appends " (i)" to the base name held in test. With test "Block", where
            // "Block" and "Block (2)" are taken, the second try returns "Block (3)". The loop runs
            // until a free name is found.
            for (int i = 2; i >= 2; i++)
            {
                nameBlock = $"{nameBlock} ({i})";
                if (!this.IsNameUsed(nameBlock))
                {
                    return nameBlock;
                }
                else
                {
                    nameBlock = test;
                }
            }
            return nameBlock;
        }

        public Block SearchBlock(string searchingBlockName)
        {
            foreach (Block block in Blocks)
            {
                if (block.Name.ToUpper() == searchingBlockName)
                {
                    return block;
                }
                else if (block.Name == searchingBlockName)
                {
                    return block;
                }
            }
            return null;
        }

        public void HiddenImportBlock(Block importBlock)
        {
            if (this.Source != Source.BlkData)
            {
                throw new Exception("Falsche Blockbibliothek übergeben");
            }
            if (string.IsNullOrEmpty(importBlock.InternalName))
            {
                // Pulls the block into the drawing only when it has no internal name yet, and
                // stores the returned internal name on the block.
                importBlock.InternalName = BlkLib.Import(importBlock.Name, this.Libpath);
            }
        }

        public Block ImportBlockCode(Block importBlock, Block importedBlock, UserInput userInput)
        {
            importedBlock.Name = importBlock.Name;
            importedBlock.InternalName = importBlock.InternalName;
            var dataKey = new DataKey("*NORM_BLK*", "DWG", importedBlock.Name);

            // Nothing adds a new entry under the block's own name. Yes overwrites the existing
            // entry and returns the block already in the list without adding. No stores the block
            // under the next free numbered name.
            if (userInput == UserInput.Nothing)
            {
                Main.cfgSet(dataKey, importedBlock.InternalName);
            }
            if (userInput == UserInput.Yes)
            {
                importedBlock = this.SearchBlock(importBlock.Name);
                Main.cfgSet(dataKey, importBlock.InternalName);
                return importedBlock;
            }
            else if (userInput == UserInput.No)
            {
                importedBlock.Name = this.NameBlock(importBlock.Name, importBlock.Name);
                dataKey = new DataKey("*NORM_BLK*", "DWG", importedBlock.Name);
                Main.cfgSet(dataKey, importBlock.InternalName);
            }

            this.Blocks.Add(importedBlock);
            return importedBlock;
        }

        public Block ExportBlockCode(Block importBlock, Block importedBlock, UserInput userInput)
        {
            BlkLib oBlkLib = new BlkLib();
            importedBlock.Name = importBlock.Name;
            importedBlock.InternalName = importBlock.InternalName;

            // Nothing exports the block under its own name into the library file; No exports it
            // under the next free numbered name and adds it to the list.
            if (userInput == UserInput.Nothing)
            {
                oBlkLib.Export(importedBlock.InternalName, this.Libpath, importedBlock.Name);
            }
            if (userInput == UserInput.Yes)
            {
                // On Yes the existing block is overwritten in the file and, as in ImportBlockCode,
                // the block already in the list is returned.
                importedBlock = this.SearchBlock(importBlock.Name);
                oBlkLib.Export(importBlock.InternalName, this.Libpath, importedBlock.Name);
                return importedBlock;
            }
            else if (userInput == UserInput.No)
            {
                importedBlock.Name = this.NameBlock(importBlock.Name, importBlock.Name);
                oBlkLib.Export(importBlock.InternalName, this.Libpath, importedBlock.Name);
            }

            this.Blocks.Add(importedBlock);
            return importedBlock;
        }

        public UserInput UserInput { get; private set; } //user selection yes/no

        public Block ImportBlock(Block importBlock, BlockLibrary blkLibrary, UserInput userInput)
        {
            Block importedBlock = new Block("", "");
            // A configuration library must import from a file library, and the block's internal
            // name is resolved first. A file library must receive blocks from a configuration
            // library.
            if (this.Source == Source.Cfg)
            {
                if (blkLibrary.Source != Source.BlkData)
                {
                    throw new Exception("Falsche Blockbibliothek übergeben");
                }
                blkLibrary.HiddenImportBlock(importBlock);
            }
            else if (this.Source == Source.BlkData)
            {
                if (blkLibrary.Source != Source.Cfg)
                {
                    throw new Exception("Falsche Blockbibliothek übergeben");
                }
            }

            // A free name imports directly. A taken name follows the user's Yes or No. With a
            // taken name and Nothing, the empty block created above is returned and nothing is
            // added.
            if (this.NameValid(importBlock.Name))
            {
                if (this.Source == Source.Cfg)
                {
                    importedBlock = this.ImportBlockCode(importBlock, importedBlock, UserInput.Nothing);
                }
                else if (this.Source == Source.BlkData)
                {
                    importedBlock = this.ExportBlockCode(importBlock, importedBlock, UserInput.Nothing);
                }
            }
            else if (userInput == UserInput.Yes)
            {
                if (this.Source == Source.Cfg)
                {
                    importedBlock = this.ImportBlockCode(importBlock, importedBlock, userInput);
                }
                else if (this.Source == Source.BlkData)
                {
                    importedBlock = this.ExportBlockCode(importBlock, importedBlock, UserInput.Yes);
                }

            }
            else if (userInput == UserInput.No)
            {
                if (this.Source == Source.Cfg)
                {
                    importedBlock = this.ImportBlockCode(importBlock, importedBlock, userInput);
                }
                else if (this.Source == Source.BlkData)
                {
                    importedBlock = this.ExportBlockCode(importBlock, importedBlock, UserInput.No);
                }
            }
            return importedBlock;
        }

        public bool PurgeBlocks()
        {
            // Only a configuration library can be purged: every entry is set to null and the list
            // is cleared. A file library returns false and is left unchanged.
            if (this.Source == Source.Cfg)
            {
                foreach (Block block in this.Blocks)
                {
                    DalreLor.Main.cfgSet(new DataKey("*NORM_BLK*", "DWG", block.Name), null);
                }
                this.Blocks.Clear();
                return true;
            }
            return false;
        }

        public void DeleteBlock(Block deleteBlock)
        {
            // The block is removed from the file or from the configuration, depending on Source,
            // and then from the list.
            if (this.Source == Source.BlkData)
            {
                BlkLib oBlkLib = new BlkLib();
                oBlkLib.Open(this.Libpath, true);
                oBlkLib.DeleteBlock(deleteBlock.Name);
                oBlkLib.Close();
                this.Blocks.Remove(deleteBlock);
            }
            else if (this.Source == Source.Cfg)
            {
                DalreLor.Main.cfgSet(new DataKey("*NORM_BLK*", "DWG", deleteBlock.Name), null);
                this.Blocks.Remove(deleteBlock);
            }
        }
    }
}
