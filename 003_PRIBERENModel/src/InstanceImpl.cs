/*
 * Base instance bound to at most one platform object: Generate creates a new one and connects it
 * with initialize set to true, while Initialize adopts an existing one and connects with false.
 * Subclasses supply the connection, the body and machining updates and the definition hash.
 */
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
	public abstract class InstanceImpl : IInstance
	{
		private IPlatformObject _PlatformObject;
		private IInstanceDefinition _Definition;
		private string _Comments;

		protected InstanceImpl(IInstanceDefinition definition) => _Definition = definition;

		internal IPlatformObject PlatformObject => _PlatformObject;

		public IPlatformObject Generate()
		{
			// A second call creates nothing and returns null.
			if (PlatformObject != null)
				return null;

			_PlatformObject = InstanceHelper.PlatformFactory.CreatePlatformObject(this);
			ConnectPlatformObject(true);
			// The description is set after connecting, from the definition name or an empty
			// string.
			PlatformObject.Description = CreateDescription();
			return PlatformObject;
		}

		public void Initialize(IPlatformObject existingPlatformObject)
		{
			_PlatformObject = existingPlatformObject;
			ConnectPlatformObject(false);
		}

		public abstract void ConnectPlatformObject(bool initialize);

		public abstract void UpdateBody();

		public abstract void UpdateMachinings();

		public string DisplayNameOriginal => _PlatformObject.DefinitionDisplayName;

		public IInstanceDefinition Definition
		{
			get { return _Definition; }
			// Changing the definition refreshes the platform description, so a platform object
			// must already exist.
			protected set
			{
				if (_Definition != value)
				{
					_Definition = value;
					_PlatformObject.Description = CreateDescription();
				}
			}
		}

		public virtual bool FirstNameWithIndex => false;

		public IGenData? DefinitionGenData => _PlatformObject?.DefinitionData;

		public virtual string CreateDescription()
		{
			if (Definition != null)
			{
				return Definition.Name;
			}
			return "";
		}

		public string Comments
		{
			// Kept locally and forwarded only once a platform object exists.
			set
			{
				_Comments = value;
				if (_PlatformObject != null)
				{
					_PlatformObject.Comments = value;
				}
			}
		}

		public UpdateProgressEventHandler OnUpdateProgress { get; set; }

		public abstract string CalculateDefinitionHash();
	}
}
