/*
 * Keeps the shared lifecycle of a machining on a part: the owner part, the partner object id and
 * the Inventor client feature that realizes it. Subclasses decide whether the geometry is valid,
 * how to generate it and its position. Update combines these, so Generate is called only when no
 * feature exists or right after Clear.
 */
namespace Model.Impl.Inventor.Machinings
{
    using Model.Impl.Inventor.Helpers;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Machinings;
    using System;

    internal abstract class Machining : IMachining
    {
        protected const string AppliedParams = "AppliedParams";
        private readonly IPart _Owner;

        private readonly ObjectID _ParnerObjectId;

        /// <summary>
        /// Throws when the owner's native definition is not an Inventor PartComponentDefinition, so
        /// every constructed instance has a ComponentDefinition to build features in.
        /// </summary>
        internal Machining(IPart owner, ObjectID parnerObjectId, bool isOntip)
        {
            this._Owner = owner;
            this._ParnerObjectId = parnerObjectId;
            this.IsOnTip = isOntip;
            this.ComponentDefinition = owner.NativeDefinition() as global::Inventor.PartComponentDefinition;
            if (this.ComponentDefinition == null)
            {
                throw new Exception("unknown owner impl");
            }
        }

        public abstract bool GeometryValid { get; }

        public IPart Owner => this._Owner;

        internal global::Inventor.ClientFeature ClientFeature { get; set; }

        public ObjectID PartnerObjectId => this._ParnerObjectId;

        protected global::Inventor.PartComponentDefinition ComponentDefinition { get; }

        /// <summary>
        /// The default reports success, so Update keeps an already generated feature with valid
        /// geometry unless a subclass overrides this.
        /// </summary>
        public virtual bool UpdatePosition()
        {
            return true;
        }

        public abstract bool Generate();

        public bool IsGenerated => this.ClientFeature != null;

        public abstract IMachining Clone(IPart newOwner);

        public abstract bool EqualsTo(IMachining machining);

        /// <summary>
        /// Delete errors are swallowed and the reference is dropped anyway, so IsGenerated turns
        /// false even if the Inventor feature stays in the part.
        /// </summary>
        public virtual void Clear()
        {
            try
            {
                this.ClientFeature?.Delete(false, false, false);
            }
            catch
            {
            }

            this.ClientFeature = null;
        }

        /// <summary>
        /// Clear has to come before Generate, because Generate implementations may return early
        /// when a feature already exists, as the plane cut does.
        /// </summary>
        public void Update()
        {
            if (this.GeometryValid)
            {
                if (this.IsGenerated)
                {
                    if (!this.UpdatePosition())
                    {
                        this.Clear();
                        this.Generate();
                    }
                }
                else
                {
                    this.Generate();
                }
            }
            else
            {
                this.Clear();
                this.Generate();
            }
        }

        public abstract AxisPointType Position { get; }

        public bool IsOnTip { get; }
    }
}
