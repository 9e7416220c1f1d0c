/*
 * An instance that is its own source: it passes null to the base constructor, then sets Source to
 * itself, so Insert's Source.Generate creates and connects its own platform object. It joins its
 * parent group on construction. Comments, and a description built from the definition, reach the
 * platform object on an initializing connect and whenever the definition changes. Subclasses
 * supply body and machining updates and the hash that UpdateDefinitionHash stores on the object.
 */
namespace PRIBEREN.Model
{
    public abstract class InstanceUnique : InstanceRefImpl, IInstance
    {
        private IInstanceDefinition _Definition;
        private string _Comments;

        public abstract void UpdateBody();
        public abstract void UpdateMachinings();

        public abstract string CalculateDefinitionHash();

        /// <summary>
        /// The definition field is set directly because the setter's name and description updates
        /// need a platform object, which does not exist yet.
        /// </summary>
        public InstanceUnique(IInstanceDefinition definition, IGroup parent) : base(null)
        {
            Source = this;
            Parent = parent;
            _Definition = definition;            
            Parent?.Add(this);
        }

        /// <summary>
        /// Comments assigned before a platform object existed reach it here.
        /// </summary>
        public override void ConnectPlatformObject(bool initialize)
        {
            base.ConnectPlatformObject(initialize);
            if (initialize)
            {
                PlatformObject.Comments = this._Comments;
                PlatformObject.Description = CreateDescription();
            }            
        }

        public virtual bool FirstNameWithIndex => false;

        public IGenData DefinitionGenData => PlatformObject?.DefinitionData;
        /// <summary>
        /// A different definition renames the object and refreshes its description; assigning the
        /// same reference does nothing.
        /// </summary>
        public IInstanceDefinition Definition {
            get => _Definition;
            protected set {
                if (_Definition != value) {
                    _Definition = value;
                    UpdateDisplayName();
                    if (PlatformObject != null)
                        PlatformObject.Description = CreateDescription();
                }
            }
        }

        /// <summary>
        /// Gives an empty string, not null, when there is no definition.
        /// </summary>
        public virtual string CreateDescription()
        {
            return Definition != null ? Definition.Name : "";
        }

        public string Comments
        {
            // Write-only; the value is kept so a later ConnectPlatformObject(true) can apply it.
            set
            {
                _Comments = value;
                if (PlatformObject != null)
                    PlatformObject.Comments = value;
                
            }
        }

        public UpdateProgressEventHandler OnUpdateProgress { get; set; }

        public string DisplayNameOriginal => PlatformObject.DefinitionDisplayName;

        protected void UpdateDefinitionHash()
        {
            if(PlatformObject != null)
                PlatformObject.DefinitionHash = CalculateDefinitionHash();
        }
    }
}
