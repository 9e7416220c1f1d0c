/*
 * Abstract base for machinings on a part. It holds the owning part, a partner object id and the
 * platform-side native object, and leaves geometry checks, cloning, comparison and parameter
 * snapshots to subclasses.
 */
namespace PRIBEREN.Model.Machinings
{
public abstract class Machining : IMachining
{
    internal const string AppliedParamsName = "AppliedParams";
    internal const string AppliedGeometryParams = "AppliedGeometryParams";
    public abstract bool GeometryValid { get; }

    public abstract IMachining Clone(IPart newOwner);

    public abstract bool EqualsTo(IMachining machining);

    public abstract AxisPointType Position { get; }

    #region serialization for Update only

    public abstract PRIBEREN.Model.Data.IBinaryDataObject AppliedParams { get; }
    public abstract PRIBEREN.Model.Data.IBinaryDataObject GetCurrentParams(bool setAsApplied);

    #endregion

    protected Machining(IPart owner, ObjectID partnerObjectId)
    {
        this.Owner = owner;
        PartnerObjectId = partnerObjectId;
    }

    public IPart Owner { get; }

    public ObjectID PartnerObjectId { get; }

    public object NativeObject { get; set; }

    /// <summary>
    /// Any attached native object counts as generated, whatever its type.
    /// </summary>
    public bool IsGenerated => NativeObject != null;
    }
    
}
