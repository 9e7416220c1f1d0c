using DalreLor;
using PRIBEREN.Model.Data.Objects;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.GdxFolder;

using System.Windows;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// Base for the windows that edit the parameters of one object (insulation, seal, ...). The
    /// object is edited in place; the platform measures, names materials and item numbers and
    /// stores the object on apply, and the preview factory draws it.
    /// </summary>
    public abstract class EditObjectVM : CommandVM
    {
        private readonly IPlattformFunctionality _Platform;
        private readonly IObjectPreviewFactory _PreviewFactory;
        private GdxInterface _Preview;

        protected EditObjectVM(DefinitionObject dataObject, IPlattformFunctionality platform, IObjectPreviewFactory previewFactory)
        {
            DataObject = dataObject;
            _Platform = platform;
            _PreviewFactory = previewFactory;
            if (_Platform != null)
                _Platform.OwnerVM = this;
        }

        protected DefinitionObject DataObject { get; set; }

        /// <summary>True while an existing object is edited, false while a new one is made.</summary>
        public bool EditMode { get; protected set; }

        /// <summary>Measuring in the model needs the platform.</summary>
        public bool AllowInteraction => _Platform != null;

        public abstract string Material { get; set; }

        public abstract string ItemNumber { get; set; }

        public string MaterialLabel => _Platform?.GetMaterialDisplayName(Material) ?? Material;

        public string ObjLabel => _Platform?.GetObjLabelDisplayName();

        public virtual Visibility ViewButtonVisibility => Visibility.Visible;

        public GdxInterface Preview
        {
            get => _Preview;
            private set
            {
                if (_Preview != value)
                {
                    _Preview = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>Raises a change for every property after the data object was replaced or reloaded.</summary>
        protected abstract void NotifyAll();

        /// <summary>The object changed as a whole, so every binding is refreshed.</summary>
        protected void UpdateDataObject()
        {
            NotifyAll();
        }

        protected void UpdatePreview()
        {
            if (_PreviewFactory != null && DataObject != null)
                Preview = _PreviewFactory.CreatePreview(DataObject, ViewDirection.FrontView, null);
        }

        /// <summary>The item number follows material and dimensions, so the platform reads it anew.</summary>
        protected void UpdateItemNumber()
        {
            if (_Platform == null || DataObject == null)
                return;
            var itemNumber = _Platform.ReadItemNumber(DataObject);
            if (itemNumber != null)
                ItemNumber = itemNumber;
        }

        /// <summary>Asks the user to measure a distance in the model; Millimeter.Invalid when cancelled or without a platform.</summary>
        protected Millimeter GetDistance(string prompt)
        {
            return _Platform?.GetDistance(prompt) ?? Millimeter.Invalid;
        }

        /// <summary>The platform stores the edited object.</summary>
        protected override bool OnApply()
        {
            return _Platform != null && _Platform.Save();
        }
    }
}
