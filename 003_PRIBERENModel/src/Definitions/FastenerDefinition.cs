/*
 * Models standard fasteners in two parts: a family (stack, prefix, norm text, default material,
 * compound and inch flags) and a definition (nominal dimension, variant, length, clamp size,
 * material and item number). Each part is turned into binary blobs. Create picks the concrete kind
 * from the family: no family gives a placeholder, a compound family a multiple definition, and any
 * other family a single one. Read and Write store the family and the definition under two separate
 * keys, because the definition bytes carry no family, and Read reattaches it. MergeWith folds a
 * selection into one definition with difference markers, and MergeBack applies such an edited
 * definition back onto an original. A multiple definition lazily expands into single parts with
 * placement matrices from the norm library.
 */
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Definitions
{
   /// <summary>
   /// Group data shared by fastener definitions. Equality and hashing depend only on Stack and
   /// IsScord, so families that differ just in prefix, text, material or inch flag compare equal.
   /// </summary>
   public class FastenerDefinitionFamily : IBinaryDataObject
   {
      /// <summary>
      /// Creates an empty instance for InitFrom to fill.
      /// </summary>
      public FastenerDefinitionFamily()
      {
      }

      /// <summary>
      /// Prefix and normText are trimmed, so neither may be null.
      /// </summary>
      internal FastenerDefinitionFamily(string stack, string prefix, string normText, Material material, bool isScord, bool isInch)
      {
         Stack = stack;
         Prefix = prefix.Trim();
         NormText = normText.Trim();
         DefaultMaterial = material;
         IsScord = isScord;
         IsInch = isInch;
      }

      public string Stack { get; private set; }
      public string Prefix { get; private set; }
      public string NormText { get; private set; }
      public Material DefaultMaterial { get; private set; }
      /// <summary>
      /// Marks a compound family; Create and Read build a MultipleFastenerDefinition for it.
      /// </summary>
      public bool IsScord { get; private set; }
      public bool IsInch { get; private set; }

      /// <summary>
      /// The object casts compare references and keep the operator from calling itself; two nulls
      /// are equal.
      /// </summary>
      public static bool operator ==(FastenerDefinitionFamily first, FastenerDefinitionFamily second)
      {
         if ((object)first == null)
            return (object)second == null;

         return first.Equals(second);
      }

      public static bool operator !=(FastenerDefinitionFamily first, FastenerDefinitionFamily second)
      {
         if ((object)first == null)
            return (object)second != null;

         return !first.Equals(second);
      }

      /// <summary>
      /// A reference match returns true at once; otherwise other must be a family with the same
      /// IsScord and Stack.
      /// </summary>
      public override bool Equals(object other)
      {
         if (other == null)
            return false;

         if (other == this)
            return true;

         if (other is FastenerDefinitionFamily o)
         {
            if (IsScord != o.IsScord)
               return false;

            if (Stack != o.Stack)
               return false;
         }
         else
            return false;

         return true;
      }

      /// <summary>
      /// Uses Stack alone, which stays consistent with Equals because equal families share Stack.
      /// </summary>
      public override int GetHashCode()
      {
         return Stack.GetHashCode();
      }

      public string TypeId { get { return "FADF"; } }

      /// <summary>
      /// Version 2 added IsInch; InitFrom still accepts version 1 data.
      /// </summary>
      private static int version = 2;

      /// <summary>
      /// Layout: type tag, version, Stack, Prefix, NormText, material internal name, IsScord,
      /// IsInch. DefaultMaterial must be set, and BinaryWriter throws on a null string.
      /// </summary>
      public byte[] ToBytes()
      {
         System.IO.MemoryStream s = new System.IO.MemoryStream();

         System.IO.BinaryWriter writer = new System.IO.BinaryWriter(s);

         writer.Write(TypeId);
         writer.Write(version);

         writer.Write(Stack);
         writer.Write(Prefix);
         writer.Write(NormText);
         writer.Write(DefaultMaterial.InternalName);
         writer.Write(IsScord);
         writer.Write(IsInch);

         return s.ToArray();
      }

      /// <summary>
      /// Reads the fields in ToBytes order after checking the type tag and rejecting any version
      /// newer than 2.
      /// </summary>
      public void InitFrom(byte[] bytes)
      {
         if (bytes == null || bytes.Length == 0)
            throw new System.Exception("bytes == null || bytes.Length == 0");

         System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);

         System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

         if (reader == null)
            throw new System.Exception("reader is null");

         string t = reader.ReadString();

         if (t != TypeId)
            throw new System.Exception("Wrong type");

         int v = reader.ReadInt32();

         if (v > version)
            throw new System.Exception("Unknown version");

         Stack = reader.ReadString();
         Prefix = reader.ReadString();
         NormText = reader.ReadString();
         string mateKey = reader.ReadString();
         // The material is stored by its internal name and looked up again here.
         DefaultMaterial = MaterialLib.Find(mateKey);
         IsScord = reader.ReadBoolean();
         // Version 1 data has no IsInch field, so IsInch keeps its default of false.
         if (v > 1)
            IsInch = reader.ReadBoolean();
      }
   }

   /// <summary>
   /// Base of the fastener definitions. Equality covers all seven describing fields, while the
   /// concrete subclass decides merging, copying and the byte format.
   /// </summary>
   public abstract class FastenerDefinition : IPartDefinition, IBinaryDataObject
   {
      /// <summary>
      /// Stays Empty when the constructor gets a null item number; ChangeItemNumber and InitFrom
      /// overwrite it directly.
      /// </summary>
      protected PieceItemNumber _ItemNumber = PieceItemNumber.Empty;

      public FastenerDefinition(FastenerDefinitionFamily definition, Material material, string nomDimension, string variantName, Millimeter length, Millimeter clampSize, PieceItemNumber itemNumber)
      {
         Family = definition;
         NomDimension = nomDimension;
         Variant = variantName;
         Length = length;
         ClampSize = clampSize;
         Material = material;

         if (itemNumber != null)
            _ItemNumber = itemNumber;
      }

      public FastenerDefinitionFamily Family { get; private set; }

      public string NomDimension { get; protected set; }

      public string Variant { get; protected set; }

      public Millimeter Length { get; protected set; }

      public Millimeter ClampSize { get; protected set; }

      public Material Material { get; protected set; }

      public string Name { get { return Variant; } }

      private string _Key;
      /// <summary>
      /// Joins stack, nominal dimension, variant, length text and clamp size text with backslashes.
      /// It is built on first read and cached, so later changes from InitFrom or Read do not show
      /// in it.
      /// </summary>
      public string Key
      {
         get
         {
            if (_Key == null)
               _Key = Family.Stack + "\\" + NomDimension + "\\" + Variant + "\\" + Length.ValueS + "\\" + ClampSize.ValueS;

            return _Key;
         }
      }

      /// <summary>
      /// Explicit interface implementation that returns the same field as the typed property below.
      /// </summary>
      ItemNumber IPartDefinition.ItemNumber
      {
         get { return _ItemNumber; }
      }

      public PieceItemNumber ItemNumber
      {
         get { return _ItemNumber; }
      }

      /// <summary>
      /// True only when every field is set and none holds one of the difference markers checked
      /// here, so a merged result that kept differing values is not valid.
      /// </summary>
      public bool Valid
      {
         get
         {
            return Family != null && NomDimension != null && NomDimension != Texts.Different &&
                  Material != null && Material != Material.Multi && Variant != null &&
                  Variant != Texts.Different && Length != null && Length != Millimeter.Different &&
                  ClampSize != null && ClampSize != Millimeter.Different;
         }
      }

      private PartDefinitionVersionID _VersionID = PartDefinitionVersionID.Empty;
      public PartDefinitionVersionID VersionID
      {
         get { return _VersionID; }
      }

      public PartDefinitionID Id
      {
         get { throw new System.NotImplementedException(); }
      }

      DefinitionID IInstanceDefinition.Id
      {
         get { throw new System.NotImplementedException(); }
      }

      public System.DateTime CreatedTime
      {
         get { throw new System.NotImplementedException(); }
      }

      public System.DateTime ChangedTime
      {
         get { throw new System.NotImplementedException(); }
      }

      public void UpdateChangedTime()
      {
         throw new System.NotImplementedException();
      }

      public abstract FastenerDefinition MergeWith(FastenerDefinition other);

      public abstract FastenerDefinition MergeBack(FastenerDefinition other);

      public abstract FastenerDefinition Copy();

      public static bool operator ==(FastenerDefinition first, FastenerDefinition second)
      {
         if ((object)first == null)
            return (object)second == null;

         return first.Equals(second);
      }

      public static bool operator !=(FastenerDefinition first, FastenerDefinition second)
      {
         if ((object)first == null)
            return (object)second != null;

         return !first.Equals(second);
      }

      /// <summary>
      /// Compares item number, family (through the family's Stack and IsScord equality), nominal
      /// dimension, variant, length, clamp size and material. Other only has to be some
      /// FastenerDefinition.
      /// </summary>
      public override bool Equals(object other)
      {
         if (other == null)
            return false;

         if (other == this)
            return true;

         if (other is FastenerDefinition o)
         {
            if (ItemNumber != o.ItemNumber)
               return false;

            if (Family != o.Family)
               return false;

            if (NomDimension != o.NomDimension)
               return false;

            if (Variant != o.Variant)
               return false;

            if (Length != o.Length)
               return false;

            if (ClampSize != o.ClampSize)
               return false;

            if (Material != o.Material)
               return false;
         }
         else
            return false;

         return true;
      }

      /// <summary>
      /// Uses the family hash only, so equal definitions, which have equal families, hash alike.
      /// </summary>
      public override int GetHashCode()
      {
         return Family.GetHashCode();
      }

      /// <summary>
      /// A placeholder as the second argument matches anything; otherwise both arguments must be
      /// single or both multiple. A first argument that is neither single nor multiple, such as a
      /// placeholder, throws when the second is not a placeholder.
      /// </summary>
      public static bool TypesEqual(FastenerDefinition fastener1, FastenerDefinition fastener2)
      {
         if (fastener2 is DummyFastenerDefinition)
            return true;

         if (fastener1 is SingleFastenerDefinition)
            return fastener2 is SingleFastenerDefinition;

         if (fastener1 is MultipleFastenerDefinition)
            return fastener2 is MultipleFastenerDefinition;

         throw new System.Exception("Unknown fastener definition");
      }

      /// <summary>
      /// Writes the protected field directly. Key does not include the item number, so its cached
      /// value stays valid.
      /// </summary>
      public static void ChangeItemNumber(FastenerDefinition definition, PieceItemNumber newItemNumber)
      {
         definition._ItemNumber = newItemNumber;
      }

      /// <summary>
      /// A null family yields a placeholder without an item number, a compound family a multiple
      /// definition, and any other family a single one.
      /// </summary>
      public static FastenerDefinition Create(FastenerDefinitionFamily family, string nomDimension, string variant, Millimeter length,
         Millimeter clampSize, Material material, PieceItemNumber itemNumber)
      {
         if (family == null)
            return new DummyFastenerDefinition(material, nomDimension, variant, length, clampSize);

         if (family.IsScord)
            return new MultipleFastenerDefinition(family, material, nomDimension, variant, length, clampSize, itemNumber);

         return
            new SingleFastenerDefinition(family, material, nomDimension, variant, length, clampSize, itemNumber);
      }

      /// <summary>
      /// IGenData keys under which Write stores the family blob and the definition blob.
      /// </summary>
      protected const string FDEFFAM = "FDEFFAM";
      protected const string FDEFIN = "FDEFIN";

      public abstract string TypeId { get; }

      public abstract byte[] ToBytes();

      public abstract void InitFrom(byte[] bytes);

      /// <summary>
      /// Returns null for missing data or a missing family. The family's IsScord chooses which
      /// subclass decodes the definition blob, and Family is set afterwards because the definition
      /// bytes omit it.
      /// </summary>
      public static FastenerDefinition Read(IGenData gen)
      {
         if (gen == null)
            return null;

         FastenerDefinitionFamily fam = BinaryDataFactory.ReadObject<FastenerDefinitionFamily>(gen, FDEFFAM);
         if (fam == null)
            return null;

         FastenerDefinition fst;

         if (fam.IsScord)
            fst = BinaryDataFactory.ReadObject<MultipleFastenerDefinition>(gen, FDEFIN);
         else
            fst = BinaryDataFactory.ReadObject<SingleFastenerDefinition>(gen, FDEFIN);

         if (fst != null)
            fst.Family = fam;

         return fst;
      }

      /// <summary>
      /// Stores the family and this definition as separate blobs, so Family must be set; a
      /// placeholder's ToBytes throws.
      /// </summary>
      public void Write(IGenData gen)
      {
         BinaryDataFactory.WriteObject(gen, FDEFFAM, Family);
         BinaryDataFactory.WriteObject(gen, FDEFIN, this);
      }
   }

   /// <summary>
   /// Placeholder for data with no family, made by Create. It is usable only as the other argument
   /// of MergeBack or TypesEqual, since its own serializing, merging and copying throw.
   /// </summary>
   public class DummyFastenerDefinition : FastenerDefinition
   {
      internal DummyFastenerDefinition(Material material, string nomDimension, string variantName, Millimeter length,
         Millimeter clampSize)
         : base(null, material, nomDimension, variantName, length, clampSize, null)
      {
      }

      public override string TypeId
      {
         get { throw new System.NotImplementedException(); }
      }

      public override byte[] ToBytes()
      {
         throw new System.Exception("Wrong call");
      }

      public override void InitFrom(byte[] bytes)
      {
         throw new System.Exception("Wrong call");
      }

      public override FastenerDefinition MergeBack(FastenerDefinition other)
      {
         throw new System.Exception("Wrong call");
      }

      public override FastenerDefinition MergeWith(FastenerDefinition other)
      {
         throw new System.Exception("Wrong call");
      }

      public override FastenerDefinition Copy()
      {
         throw new System.Exception("Wrong call");
      }
   }

   public class SingleFastenerDefinition : FastenerDefinition
   {
      /// <summary>
      /// InitFrom accepts only exactly this version.
      /// </summary>
      private static int version = 1;

      public override string TypeId
      {
         get { return "SFDF"; }
      }

      /// <summary>
      /// Creates an empty instance for InitFrom; Family stays null until Read assigns it.
      /// </summary>
      public SingleFastenerDefinition()
         : base(null, null, null, null, null, null, null)
      {
      }

      internal SingleFastenerDefinition(
         FastenerDefinitionFamily definition, Material material, string nomDimension, string variantName,
         Millimeter length, Millimeter clampSize, PieceItemNumber itemNumber)
         : base(definition, material, nomDimension, variantName, length, clampSize, itemNumber)
      {
      }

      /// <summary>
      /// GetOffsetInMultipart reads indices 0 to 11 of this list; Parts fills it for each part
      /// taken from the library.
      /// </summary>
      public System.Collections.Generic.List<double> ScordMatrix { get; internal set; }

      /// <summary>
      /// Combines two definitions for a multi-selection. A field keeps its value when both sides
      /// agree, becomes null (Millimeter.Null for sizes) when either side lacks it, and otherwise
      /// gets a difference marker. For example, lengths 20 and 25 give Millimeter.Different, while
      /// equal variants A and A stay A. The result is always a single definition, whatever other
      /// is.
      /// </summary>
      public override FastenerDefinition MergeWith(FastenerDefinition other)
      {
         FastenerDefinitionFamily family = Family;
         string variant = Variant;
         string nomDimension = NomDimension;
         Millimeter length = Length;
         Millimeter clampSize = ClampSize;
         Material material = Material;
         PieceItemNumber item = ItemNumber;

         // Families that differ by Stack or IsScord are dropped to null rather than marked.
         if (family != other.Family)
            family = null;

         if (variant == null || other.Variant == null)
            variant = null;
         else if (variant != other.Variant)
            variant = "Different";

         if (nomDimension == null || other.NomDimension == null)
            nomDimension = null;
         else if (nomDimension != other.NomDimension)
            nomDimension = "Different";

         if (length == Millimeter.Null || other.Length == Millimeter.Null)
            length = Millimeter.Null;
         else if (length != other.Length)
            length = Millimeter.Different;

         if (clampSize == Millimeter.Null || other.ClampSize == Millimeter.Null)
            clampSize = Millimeter.Null;
         else if (clampSize != other.ClampSize)
            clampSize = Millimeter.Different;

         if (material == null || other.Material == null)
            material = null;
         else if (material != other.Material)
            material = Material.Multi;

         if (item == null || other.ItemNumber == null)
            item = null;
         else if (item != other.ItemNumber)
            item = PieceItemNumber.Different;

         return new SingleFastenerDefinition(family, material, nomDimension, variant, length, clampSize, item);
      }

      /// <summary>
      /// Applies values edited on a merged definition back onto this one, keeping this definition's
      /// value wherever other holds a missing or marker value. Returns this when other is null or
      /// equal with the same item number, and null when other is a multiple definition.
      /// </summary>
      public override FastenerDefinition MergeBack(FastenerDefinition other)
      {
         if (other == null || other.ItemNumber == ItemNumber && other == this)
            return this;

         if (other is SingleFastenerDefinition || other is DummyFastenerDefinition)
         {
            FastenerDefinitionFamily family = other.Family;
            if (family == null)
               family = Family;

            string variant = other.Variant;
            // Here null, "" or "Different" in other means "keep the current value". The multiple variant treats
            // only null that way.
            if (variant == null || variant == "" || variant == "Different")
               variant = Variant;

            string nomDimension = other.NomDimension;
            if (nomDimension == null || nomDimension == "" || nomDimension == "Different")
               nomDimension = NomDimension;

            Millimeter length = other.Length;
            if (length == null || length == Millimeter.Null)
               length = Length;

            Millimeter clampSize = other.ClampSize;
            if (clampSize == null || clampSize == Millimeter.Null)
               clampSize = ClampSize;

            Material material = other.Material ?? Material;

            // The item number is taken over even when null; only the Different marker keeps the
            // current one.
            PieceItemNumber item = other.ItemNumber;

            // A merged length can be Millimeter.Different, which passes the null fallback above,
            // so it is mapped back here. For example, after lengths 20 and 25 were merged, each
            // original keeps its own 20 or 25.
            if (length == Millimeter.Different)
               length = Length;

            if (clampSize == Millimeter.Different)
               clampSize = ClampSize;

            if (material == Material.Multi)
               material = Material;

            if (item == PieceItemNumber.Different)
               item = ItemNumber;

            return new SingleFastenerDefinition(family, material, nomDimension, variant, length, clampSize, item);
         }

         return null;
      }

      /// <summary>
      /// Builds a new instance with the same field values; ScordMatrix is not carried over, and Key
      /// is rebuilt on first use.
      /// </summary>
      public override FastenerDefinition Copy()
      {
         return new SingleFastenerDefinition(Family, Material, NomDimension, Variant, Length, ClampSize, ItemNumber);
      }

      /// <summary>
      /// Layout: type tag, version, Variant, NomDimension, length and clamp size as doubles,
      /// material internal name and item number text. Family is written separately by Write. Every
      /// field must be set, since null strings or sizes throw here.
      /// </summary>
      public override byte[] ToBytes()
      {
         System.IO.MemoryStream s = new System.IO.MemoryStream();

         System.IO.BinaryWriter writer = new System.IO.BinaryWriter(s);

         writer.Write(TypeId);
         writer.Write(version);

         writer.Write(Variant);
         writer.Write(NomDimension);

         writer.Write(Length.Value);
         writer.Write(ClampSize.Value);

         writer.Write(Material.InternalName);

         writer.Write(ItemNumber.Value);

         return s.ToArray();
      }

      /// <summary>
      /// Decodes the ToBytes layout, rejecting any other type tag and any version but 1, and
      /// resolves the material by its internal name.
      /// </summary>
      public override void InitFrom(byte[] bytes)
      {
         if (bytes == null || bytes.Length == 0)
            throw new System.Exception("bytes == null || bytes.Length == 0");

         System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);

         System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

         if (reader == null)
            throw new System.Exception("reader is null");

         string t = reader.ReadString();

         if (t != TypeId)
            throw new System.Exception("Wrong type");

         int v = reader.ReadInt32();

         if (v != version)
            throw new System.Exception("Wrong version");

         Variant = reader.ReadString();
         NomDimension = reader.ReadString();

         Length = new Millimeter(reader.ReadDouble());
         ClampSize = new Millimeter(reader.ReadDouble());

         string mateKey = reader.ReadString();
         Material = MaterialLib.Find(mateKey);

         _ItemNumber = new PieceItemNumber(reader.ReadString());
      }
   }

   /// <summary>
   /// Compound fastener built from several single parts. MergeWith and MergeBack follow the single
   /// definition except for the differences noted on them.
   /// </summary>
   public class MultipleFastenerDefinition : FastenerDefinition, IGroupDefinition
   {
      private static int version = 1;

      public override string TypeId
      {
         get { return "MFDF"; }
      }

      /// <summary>
      /// Cache behind Parts; once filled it is never rebuilt.
      /// </summary>
      private readonly System.Collections.Generic.List<SingleFastenerDefinition> _Parts = new System.Collections.Generic.List<SingleFastenerDefinition>();
      /// <summary>
      /// Built on first access. The first part copies this definition's own values under a
      /// non-compound copy of the family, then one part is added for each additional record the
      /// norm library returns for this stack, nominal dimension and length. Requires Family and
      /// Length to be set.
      /// </summary>
      public System.Collections.Generic.List<SingleFastenerDefinition> Parts
      {
         get
         {
            if (_Parts.Count == 0)
            {
               SingleFastenerDefinition newDef =
                     FastenerDefinition.Create(
                           new FastenerDefinitionFamily(Family.Stack, Family.Prefix, Family.NormText, Material, false, Family.IsInch),
                           NomDimension, Variant, Length, ClampSize, Material, null) as SingleFastenerDefinition;

               _Parts.Add(newDef);

               BRAVATEC.Wrappers.DataContainerScordPart[] addParts = NormPartsLibrary.LoadAdditionalScordMetaData(Family.Stack, NomDimension, Length.Value).ToArray();

               foreach (BRAVATEC.Wrappers.DataContainerScordPart part in addParts)
               {
                  // A part that is not multi-material takes the compound's material whenever the
                  // library material differs from it.
                  Material PartMaterial = NormDataTree.ConvertMaterial(part._Material);

                  if (!part._IsMultiMaterial && Material != PartMaterial)
                     PartMaterial = Material;

                  bool IsInch = part._INSUNIT == BRAVATEC.Wrappers.AthUnitTypes.INCH;
                  // Inch records have their standard length converted to millimeters; every part
                  // takes the compound's clamp size.
                  Millimeter PartLength = IsInch ? new Inch(part._StdLength).ToMillimeter() : new Millimeter(part._StdLength);

                  newDef = FastenerDefinition.Create(new FastenerDefinitionFamily(part._Stack, part._PrefixDIN,
                     part._Label, PartMaterial, false, IsInch), part._NominalSize, part._Variant, PartLength,
                     ClampSize, PartMaterial, null) as SingleFastenerDefinition;

                  newDef.ScordMatrix = new System.Collections.Generic.List<double>(part._ScordMatrix);

                  _Parts.Add(newDef);
               }
            }

            return _Parts;
         }
      }

      public MultipleFastenerDefinition()
         : base(null, null, null, null, null, null, null)
      {
      }

      internal MultipleFastenerDefinition(FastenerDefinitionFamily family, Material material, string nomDimension, string variantName,
         Millimeter length, Millimeter clampSize, PieceItemNumber itemNumber)
         : base(family, material, nomDimension, variantName, length, clampSize, itemNumber)
      {
      }

      /// <summary>
      /// Always true, which marks this definition as a group.
      /// </summary>
      public bool IsCompound { get { return true; } }

      /// <summary>
      /// Builds the part's placement in two steps: axes from matrix entries 0–2, 4–6 and 8–10 at
      /// the origin, then a translation from entries 3, 7 and 11 converted from millimeters to
      /// centimeters. Returns null when the matrix is empty.
      /// </summary>
      public static PRIBEREN.NetMath.Matrix3D GetOffsetInMultipart(SingleFastenerDefinition part)
      {
      if (part.ScordMatrix.Count > 0)
      {
         PRIBEREN.NetMath.Matrix3D mat = PRIBEREN.NetMath.Matrix3D.ToCoordinateSystem(new PRIBEREN.NetMath.Point3D(0,0,0),
            new PRIBEREN.NetMath.Vector3D(part.ScordMatrix[0], part.ScordMatrix[1], part.ScordMatrix[2]),
            new PRIBEREN.NetMath.Vector3D(part.ScordMatrix[4], part.ScordMatrix[5], part.ScordMatrix[6]),
            new PRIBEREN.NetMath.Vector3D(part.ScordMatrix[8], part.ScordMatrix[9], part.ScordMatrix[10]));
         Millimeter zOffs = new Millimeter(part.ScordMatrix[3]);
         Millimeter xOffs = new Millimeter(part.ScordMatrix[7]);
         Millimeter yOffs = new Millimeter(part.ScordMatrix[11]);
         PRIBEREN.NetMath.Matrix3D transl = PRIBEREN.NetMath.Matrix3D.CreateTranslation(new PRIBEREN.NetMath.Vector3D(zOffs.ToCentimeter().Value, yOffs.ToCentimeter().Value, xOffs.ToCentimeter().Value));
         mat.Transform(transl);
         return mat;
      }
      return null;
      }

      /// <summary>
      /// Unlike the single version, differing variants or nominal dimensions become null instead of
      /// a Different text, and the result is always a multiple definition.
      /// </summary>
      public override FastenerDefinition MergeWith(FastenerDefinition other)
      {
         FastenerDefinitionFamily family = Family;
         string variant = Variant;
         string nomDimension = NomDimension;
         Millimeter length = Length;
         Millimeter clampSize = ClampSize;
         Material material = Material;
         PieceItemNumber item = ItemNumber;

         if (family != other.Family)
            family = null;

         if (variant != other.Variant)
            variant = null;

         if (nomDimension != other.NomDimension)
            nomDimension = null;

         if (length == Millimeter.Null || other.Length == Millimeter.Null)
            length = Millimeter.Null;
         else if (length != other.Length)
            length = Millimeter.Different;

         if (clampSize == Millimeter.Null || other.ClampSize == Millimeter.Null)
            clampSize = Millimeter.Null;
         else if (clampSize != other.ClampSize)
            clampSize = Millimeter.Different;

         if (material == null || other.Material == null)
            material = null;
         else if (material != other.Material)
            material = Material.Multi;

         if (item == null || other.ItemNumber == null)
            item = null;
         else if (item != other.ItemNumber)
            item = PieceItemNumber.Different;

         return new MultipleFastenerDefinition(family, material, nomDimension, variant, length, clampSize, item);
      }

      /// <summary>
      /// Counterpart of the single MergeBack that accepts multiple definitions or placeholders; a
      /// single definition as other returns null.
      /// </summary>
      public override FastenerDefinition MergeBack(FastenerDefinition other)
      {
         if (other == null || (other == this && ItemNumber == other.ItemNumber))
            return this;

         if (other is MultipleFastenerDefinition || other is DummyFastenerDefinition)
         {
            // Only a null reference, or Millimeter.Null for a size, in other falls back to this definition's value, so empty
            // strings are taken over.
            FastenerDefinitionFamily family = other.Family ?? Family;
            string variant = other.Variant ?? Variant;
            string nomDimension = other.NomDimension ?? NomDimension;
            Millimeter length = other.Length == null || other.Length == Millimeter.Null ? Length : other.Length;
            Millimeter clampSize = other.ClampSize == null || other.ClampSize == Millimeter.Null ? ClampSize : other.ClampSize;
            Material material = other.Material ?? Material;
            // The item number comes from other even when it is null; only
            // PieceItemNumber.Different keeps this definition's number.
            PieceItemNumber item = other.ItemNumber;

            if (length == Millimeter.Different)
               length = Length;

            if (clampSize == Millimeter.Different)
               clampSize = ClampSize;

            if (material == Material.Multi)
               material = Material;

            if (item == PieceItemNumber.Different)
               item = ItemNumber;

            return new MultipleFastenerDefinition(family, material, nomDimension, variant, length, clampSize, item);
         }

         return null;
      }

      /// <summary>
      /// Builds a new instance with the same field values but not the cached Parts, which the copy
      /// rebuilds on demand.
      /// </summary>
      public override FastenerDefinition Copy()
      {
         return new MultipleFastenerDefinition(Family, Material, NomDimension, Variant, Length, ClampSize, ItemNumber);
      }

      /// <summary>
      /// Uses the same layout as the single definition, tagged with this type's id.
      /// </summary>
      public override byte[] ToBytes()
      {
         System.IO.MemoryStream s = new System.IO.MemoryStream();

         System.IO.BinaryWriter writer = new System.IO.BinaryWriter(s);

         writer.Write(TypeId);
         writer.Write(version);

         writer.Write(Variant);
         writer.Write(NomDimension);

         writer.Write(Length.Value);
         writer.Write(ClampSize.Value);

         writer.Write(Material.InternalName);

         writer.Write(ItemNumber.Value);

         return s.ToArray();
      }

      /// <summary>
      /// Accepts only this type tag and version 1; Read assigns Family afterwards.
      /// </summary>
      public override void InitFrom(byte[] bytes)
      {
         if (bytes == null || bytes.Length == 0)
            throw new System.Exception("bytes == null || bytes.Length == 0");

         System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);

         System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

         if (reader == null)
            throw new System.Exception("reader is null");

         string t = reader.ReadString();

         if (t != TypeId)
            throw new System.Exception("Wrong type");

         int v = reader.ReadInt32();

         if (v != version)
            throw new System.Exception("Wrong version");

         Variant = reader.ReadString();
         NomDimension = reader.ReadString();

         Length = new Millimeter(reader.ReadDouble());
         ClampSize = new Millimeter(reader.ReadDouble());

         string mateKey = reader.ReadString();
         Material = MaterialLib.Find(mateKey);

         _ItemNumber = new PieceItemNumber(reader.ReadString());
      }

      /// <summary>
      /// Compares the same fields as the base class, but other must itself be a multiple
      /// definition.
      /// </summary>
      public override bool Equals(object other)
      {
         if (other == null)
            return false;

         if (other == this)
            return true;

         if (other is MultipleFastenerDefinition o)
         {
            if (ItemNumber != o.ItemNumber)
               return false;

            if (Family != o.Family)
               return false;

            if (NomDimension != o.NomDimension)
               return false;

            if (Variant != o.Variant)
               return false;

            if (Length != o.Length)
               return false;

            if (ClampSize != o.ClampSize)
               return false;

            if (Material != o.Material)
               return false;
         }
         else
            return false;

         return true;
      }

      /// <summary>
      /// Uses the family hash from the base class, which matches this Equals.
      /// </summary>
      public override int GetHashCode()
      {
         return base.GetHashCode();
      }
   }
}
