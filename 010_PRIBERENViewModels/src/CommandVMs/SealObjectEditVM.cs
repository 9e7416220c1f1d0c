/*
 * Edits a SealDefinition through property setters that write straight into the wrapped data object
 * and then raise change notifications. The Width and Angle setters each call UpdatePreview and
 * UpdateItemNumber before notifying their own name. The Material setter also calls
 * UpdateDataObject and notifies ItemNumber and MaterialLabel. Each setter skips all work when the
 * new value equals the current one. Width can also be set from a measured distance through a
 * lazily created command, and derived editors supply IsAngleEnable.
 */
namespace PRIBEREN.ViewModels.CommandVMs
{
  using ViewModels.Core;
  using Model;
  using Model.Data.Objects;
  using Model.Data.Units;
  using System.Windows;

  // Base class for seal editing.
  public abstract class SealObjectEditVM : EditObjectVM
  {
    public abstract bool IsAngleEnable { get; set; }

    public SealObjectEditVM(SealDefinition seal, IPlattformFunctionality platform, IObjectPreviewFactory previewFactory) :
  base(seal, platform, previewFactory)
    {
    }

    /// <summary>
    /// Returns the own data object, as an SealDefinition.
    /// </summary>
    private new SealDefinition DataObject => base.DataObject as SealDefinition;

    public override Visibility ViewButtonVisibility => Visibility.Collapsed;

    /// <summary>
    /// Notifies all changes.
    /// </summary>
    protected override void NotifyAll()
    {
      this.UpdatePreview();

      // Reflection over the data object's runtime type raises a notification for every public
      // property name, so bindings whose names match those properties are refreshed without
      // listing them by hand.
      foreach (var item in DataObject.GetType().GetProperties())
      {
        string itemName = item.Name;
        this.NotifyPropertyChanged(itemName);
      }

      NotifyPropertyChanged("MaterialLabel");
      NotifyPropertyChanged("ObjLabel");
    }

    /// <summary>
    /// Width
    /// </summary>
    public Millimeter Width
    {
      get { return this.DataObject.Width; }
      set
      {
        // The equality check keeps an unchanged value from re-running the preview and item number
        // updates and from raising a notification.
        if (this.Width != value)
        {
          this.DataObject.Width = value;
          this.UpdatePreview();
          this.UpdateItemNumber();
          this.NotifyPropertyChanged("Width");
        }
      }
    }

    RelayCommand _CmdMeasureWidth;
    public System.Windows.Input.ICommand CmdMeasureWidth
    {
      get
      {
        // The command is created on first access and reused afterwards, so every read returns the
        // same instance.
        if (_CmdMeasureWidth == null)
        {
          _CmdMeasureWidth =
            new RelayCommand(param =>
              {
                Millimeter dist = this.GetDistance(Text.DB["PLT_SpacerObjectEdit_002", "Breite messen"]);
                // Width is only overwritten when the measurement is not Millimeter.Invalid;
                // otherwise it keeps its old value.
                if (dist != Millimeter.Invalid)
                  this.Width = dist;
              }
              , param => AllowInteraction
              );
        }
        return _CmdMeasureWidth;
      }
    }

    /// <summary>
    /// Profile angle
    /// </summary>
    public Radian Angle
    {
      get { return this.DataObject.Angle; }
      set
      {
        if (this.Angle != value)
        {
          this.DataObject.Angle = value;
          this.UpdatePreview();
          this.UpdateItemNumber();
          this.NotifyPropertyChanged("Angle");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Material value.
    /// </summary>
    public override string Material
    {
      get { return this.DataObject.Material; }
      set
      {
        if (this.Material != value)
        {
          this.DataObject.Material = value;
          // Here the preview is refreshed last, after the data object update and all
          // notifications.
          this.UpdateDataObject();
          this.UpdateItemNumber();
          this.NotifyPropertyChanged("Material");
          this.NotifyPropertyChanged("ItemNumber");
          this.NotifyPropertyChanged("MaterialLabel");
          this.UpdatePreview();
        }
      }
    }

    public override string ItemNumber
    {
      get { return DataObject.ItemNumber.Value; }
      set
      {
        if (this.ItemNumber != value)
        {
          // The string is wrapped in a new ProfileItemNumber, and the getter reads it back through
          // Value.
          this.DataObject.ItemNumber = new Model.Definitions.Properties.ProfileItemNumber(value);
          this.NotifyPropertyChanged("ItemNumber");
        }
      }
    }

    /// <summary>
    /// Returns Millimeter.Null unless a derived editor overrides it to supply a length.
    /// </summary>
    protected virtual Millimeter GetLength()
    {
      return Millimeter.Null;
    }
    
    protected override bool OnApply()
    {
      // The base result alone decides, so a false from the base is passed straight through.
      if (!base.OnApply())
        return false;
      
      return true;
    }
  }
}
