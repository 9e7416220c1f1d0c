/*
 * Links one model instance (its Source) to a platform object that holds the native object, name,
 * tag, transformation and generic data. Typed properties registered through CreateProperty are
 * read from or written to that object in passes: a fresh object gets definition properties read
 * and then all of them written, and an adopted existing object has all of them read. Insert makes
 * sure a platform object exists, either generated by the source or taken as a referenced copy of
 * the source's object. It then builds the native object at the cached transformation and pushes
 * the tag, display name and occurrence properties. Tag, transformation and ref id are cached in
 * fields and copied to the platform object once it exists.
 */
using System.Collections.Generic;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    public class InstanceRefImpl : IInstanceRef
    {
        #region New Model Property
        /// <summary>
        /// Each CreateProperty overload binds a typed property to this instance and appends it to
        /// _ModelProperties, so list order is the order the read and write passes visit. isDefProp
        /// decides which of the filtered passes includes the property.
        /// </summary>
        internal ModelPropertyEnum<T> CreateProperty<T>(string name, T defValue, bool isDefProp) where T : System.Enum
        {
            var result = new ModelPropertyEnum<T>(name, defValue, this, isDefProp);
            _ModelProperties.Add(result);
            return result;
        }
        internal ModelPropertyInt CreateProperty(string name, int defValue, bool isDefProp)
        {
            var result = new ModelPropertyInt(name, defValue, this, isDefProp);
            _ModelProperties.Add(result);
            return result;
        }
        internal ModelPropertyMatrix2D CreateProperty(string name, Matrix2D defValue, bool isDefProp)
        {
            var result = new ModelPropertyMatrix2D(name, defValue, this, isDefProp);
            _ModelProperties.Add(result);
            return result;
        }
        internal ModelPropertyMatrix3D CreateProperty(string name, Matrix3D defValue, bool isDefProp)
        {
            var result = new ModelPropertyMatrix3D(name, defValue, this, isDefProp);
            _ModelProperties.Add(result);
            return result;
        }
        /// <summary>
        /// The AxisID, SurfaceID and PanelID overloads take no name, because ModelPropertyObjectID
        /// uses the ID type's id as the property name.
        /// </summary>
        internal ModelPropertyAxisID CreateProperty(AxisID defValue, bool isDefProp)
        {
            var result = new ModelPropertyAxisID(defValue, this, isDefProp);
            _ModelProperties.Add(result);
            return result;
        }
        internal ModelPropertySurfaceID CreateProperty(SurfaceID defValue, bool isDefProp)
        {
            var result = new ModelPropertySurfaceID(defValue, this, isDefProp);
            _ModelProperties.Add(result);
            return result;
        }
        internal ModelPropertyPanelID CreateProperty(PanelID defValue, bool isDefProp)
        {
            var result = new ModelPropertyPanelID(defValue, this, isDefProp);
            _ModelProperties.Add(result);
            return result;
        }
        internal ModelPropertyMM CreateProperty(string name, Data.Units.Millimeter defValue, bool isDefProp)
        {
            var result = new ModelPropertyMM(name, defValue, this, isDefProp);
            _ModelProperties.Add(result);
            return result;
        }
        private readonly List<IModelProperty> _ModelProperties = new List<IModelProperty>();
        /// <summary>
        /// With definitionOnly true, only properties created with isDefProp are read; with false,
        /// every registered property is read.
        /// </summary>
        private void ReadProperties(bool definitionOnly = false)
        {
            foreach (var property in _ModelProperties)
            {
                if (!definitionOnly || property.IsDefProp)
                    property.Read();
            }
        }
        /// <summary>
        /// With occurenceOnly true, only properties whose isDefProp is false are written, and
        /// definition properties keep what the platform object already holds; with false, every
        /// property is written.
        /// </summary>
        private void WriteProperties(bool occurenceOnly = false)
        {
            foreach (var property in _ModelProperties)
            {
                if (!occurenceOnly || !property.IsDefProp)
                    property.Write();
            }
        }
        #endregion New Model Property


        /// <summary>
        /// A non-null source that is an InstanceImpl with a platform object gives this instance a
        /// referenced copy, with this instance as its model object. Otherwise _PlatformObject stays
        /// null until Generate, Insert or InitializeFrom sets it. The position number is created
        /// here but initialised only in ConnectPlatformObject.
        /// </summary>
        public InstanceRefImpl(IInstance source)
        {
            Source = source;
            if(Source != null)
            {
                _PlatformObject = (Source as InstanceImpl)?.PlatformObject?.CreateReferencedCopy();
                if (_PlatformObject != null)
                    _PlatformObject.ModelObject = this;
            }
            _PositionNumber = new PositionNumber(this);
        }     

        /// <summary>
        /// Subclasses return true to get a "Tag" string property on the platform object; the base
        /// class never creates one.
        /// </summary>
        protected virtual bool IsTagable => false;

        private readonly PositionNumber _PositionNumber;


        public IGroup Parent { get; protected internal set; }

        public IInstance Source { get; protected set; }

        /// <summary>
        /// With createIfNotExists, a new id is saved to the occurrence data and dropped again when
        /// that data is null. So the result stays null until a platform object with data exists.
        /// </summary>
        public RefId GetRefId(bool createIfNotExists)
        {
            if(createIfNotExists && _RefId == null)
            {
                _RefId = new RefId();
                if (!SaveRefId())
                    _RefId = null;
            }
            return _RefId;
        }
        private RefId _RefId;

        /// <summary>
        /// Replaces the cache with whatever RefId.Get finds in the occurrence data.
        /// </summary>
        protected void ReadRefId()
        {
            _RefId = RefId.Get(OccurrenceGenData);
        }

        /// <summary>
        /// Returns whether occurrence data was present; _RefId must already be set when it is.
        /// </summary>
        protected bool SaveRefId()
        {
            if (OccurrenceGenData != null)
                _RefId.Save(OccurrenceGenData);
            return OccurrenceGenData != null;
        }


        private IPlatformObjectStringProperty _TagProperty;

        /// <summary>
        /// Creates the tag property at most once per platform object; the PlatformObject setter
        /// resets _TagProperty so a new object gets its own.
        /// </summary>
        protected void InitTagProperty()
        {
            
            if(IsTagable && _TagProperty == null)
                _TagProperty = PlatformObject.InitPropStr("Tag");
        }

        /// <summary>
        /// initialization true means the object was just created here: definition properties are
        /// read, all properties written, and the model's tag pushed to the object and its part
        /// number. false means adopting an existing object: properties, transformation (unless
        /// empty) and tag are taken from it. The position number is initialised last, after the tag
        /// property exists.
        /// </summary>
        public virtual void ConnectPlatformObject(bool initialization)
        {
            InitTagProperty();
            if (initialization)
            {
                ReadProperties(true);
                WriteProperties();
                if(_TagProperty != null)
                {
                    _TagProperty.Value = Tag.Value;
                    PlatformObject.SetDefinitionPartNumber(_Tag.Value);
                }
            }
            else //from Bravatec
            {
                ReadProperties();
                if (!_PlatformObject.Empty)
                    _Transformation = _PlatformObject.Transformation;
                if (_TagProperty?.Value != null)
                    _Tag = new Tag(_TagProperty.Value);
            }
            _PositionNumber.Init();
        }              


        /// <summary>
        /// Assigns the field directly, bypassing the PlatformObject setter, then takes properties,
        /// transformation and tag from the adopted object.
        /// </summary>
        public void InitializeFrom(IPlatformObject existingPlatformObject)
        {            
            _PlatformObject = existingPlatformObject;
            _PlatformObject.ModelObject = this;

            ConnectPlatformObject(false);
        }

       
        /// <summary>
        /// When _PlatformObject does not exist, Source.Generate is called; a source other than this
        /// one fills its own object, and a referenced copy of it is taken. Returns false when the native object cannot be created,
        /// before any tag or property is written.
        /// </summary>
        public virtual bool Insert()
        {
            if(_PlatformObject == null)
            {
                // When Source is this instance, as in InstanceUnique, Generate sets
                // _PlatformObject through the setter and connects it, so the referenced copy below
                // is skipped.
                Source.Generate();
                if (_PlatformObject == null)
                    PlatformObject = (Source as InstanceImpl)?.PlatformObject?.CreateReferencedCopy();
            }
            
            _PlatformObject.ModelObject = this;
            if (!_PlatformObject.GenerateNativeObject(Transformation, null))
                return false;


            InitTagProperty();
            if (_TagProperty != null)
            {
                _TagProperty.Value = Tag.Value;
                PlatformObject.SetDefinitionPartNumber(_Tag.Value);
            }
                

            // The name is built after the tag is pushed; UpdateDisplayName returns without change
            // for an empty object.
            UpdateDisplayName();
            // Only occurrence properties are written here; definition properties keep the values
            // the object already holds.
            WriteProperties(true);
            return true;
        }

        #region PlatformObject           
        /// <summary>
        /// Assigning a different object clears the cached tag property so InitTagProperty creates
        /// one on the new object; assigning the same object does nothing.
        /// </summary>
        public IPlatformObject PlatformObject
        {
            get => _PlatformObject;

            private set
            {
                if(_PlatformObject != value)
                {
                    _PlatformObject = value;
                    _TagProperty = null;
                }
            }
        }
        private IPlatformObject _PlatformObject;

        #endregion PlatformObject
        


        /// <summary>Description Tag</summary>
        public virtual Tag Tag
        {
            get => _Tag;
            // Until a tag property exists the tag is only cached, and ConnectPlatformObject(true)
            // or Insert pushes it later. IsBomFantom becomes true for Tag.Fantom and false for any
            // other tag.
            set
            {
                if (_Tag != value)
                {
                    _Tag = value;
                    if (_TagProperty != null)
                    {
                        PlatformObject.IsBomFantom = _Tag == Tag.Fantom;
                        _TagProperty.Value = _Tag.Value;
                        PlatformObject.SetDefinitionPartNumber(_Tag.Value);
                    }
                }
            }
        }
        private Tag _Tag = Tag.Empty;

        /// <summary>
        /// Returns the new object only when none existed; with an existing object it returns null,
        /// so null here does not mean failure. The description comes from Source, which must be
        /// set.
        /// </summary>
        public IPlatformObject Generate()
        {
            if (PlatformObject == null)
            {
                PlatformObject = InstanceHelper.PlatformFactory.CreatePlatformObject(this);
                ConnectPlatformObject(true);

                PlatformObject.Description = Source.CreateDescription();

                return PlatformObject;
            }
            return null;
        }

        /// <summary>
        /// The factory's result replaces the current object through the setter, which clears the
        /// tag property when a different object comes back.
        /// </summary>
        protected virtual void DeleteBody()
        {
            if (PlatformObject != null)
            {
                PlatformObject = InstanceHelper.PlatformFactory.ResetBody(PlatformObject);
            }
        }
        

        /// <summary>
        /// The value is cached even without a platform object or with an empty one; Insert later
        /// applies it through GenerateNativeObject.
        /// </summary>
        public Matrix3D Transformation
        {
            get => _Transformation;
            set
            {
                if (_Transformation != value)
                {
                    _Transformation = value;
                    if (_PlatformObject != null && !_PlatformObject.Empty)
                        _PlatformObject.Transformation = value;
                }
            }
        }
        /// <summary>
        /// Copies from the platform object into the field, bypassing the setter, so nothing is
        /// written back.
        /// </summary>
        public void RefreshTransformation()
        {
            if (_PlatformObject != null)
                _Transformation = _PlatformObject.Transformation;

        }
        private Matrix3D _Transformation = Matrix3D.Identity;


        public PositionNumber PositionNumber => _PositionNumber;
        
        public IGenData OccurrenceGenData  => _PlatformObject?.ObjectData;

        public string DisplayName => _PlatformObject.DisplayName;

        /// <summary>
        /// Joins names with underscores. Under a group reference the parent's full name is used
        /// recursively, and under any other group only the parent's original name. Example: an
        /// instance named B under a group reference whose full name is G_A gives G_A_B.
        /// </summary>
        public string FullDisplayName
        {
            get
            {
                if (Parent == null)
                    return DisplayName;
                if (Parent is IGroupRef pGroup)
                    return pGroup.FullDisplayName + "_" + DisplayName;
                return Parent.DisplayNameOriginal + "_" + DisplayName;
            }
        }
        /// <summary>
        /// Without a definition the name is the component type's display string alone. With one,
        /// type string T, position 3 and definition D give T.3[D].
        /// </summary>
        public virtual string CreateDisplayName()
        {
            if (Source.Definition == null)
            {
                return _PlatformObject.ComponentType.DisplayString();
            }
            else
            {
                return _PlatformObject.ComponentType.DisplayString() + "." + PositionNumber.Value + "[" + Source.Definition.Name + "]";
            }
        }
        /// <summary>
        /// A null name from an override leaves the name unchanged; SetNextFreeName also receives
        /// the source's FirstNameWithIndex flag.
        /// </summary>
        public void UpdateDisplayName()
        {
            if (PlatformObject == null || PlatformObject.Empty)
                return;

            var name = CreateDisplayName();
            if (name != null)
                _PlatformObject.SetNextFreeName(name, Source.FirstNameWithIndex);
        }
        public void SetRepresentation(RepresentationKind kind) => _PlatformObject?.SetRepresentation(kind);


        /// <summary>
        /// Only clears Parent, then deletes the native object; PlatformObject must be set.
        /// </summary>
        public void Remove()
        {
            Parent = null;
            PlatformObject.DeleteNativeObject();
        }
    }
}
