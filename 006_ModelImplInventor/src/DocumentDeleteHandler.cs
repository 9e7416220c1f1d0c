/*
 * Watches one assembly document for deletions and mirrors them into the model, and reads or writes
 * named user-defined document properties. DocumentDeleteHandler subscribes to the document's
 * OnDelete event in its constructor. On the before-timing it resolves the current element through
 * InvAddinApplication.UpdateCurrentObject and deletes the matching model entity. On the
 * after-timing it updates the model and the document in one transaction, but only if a deletion
 * changed the model. Both steps share _Elevation and _NeedUpdate, so they depend on the host
 * raising the before-timing ahead of the after-timing. DocProperty caches the property it finds at
 * construction and creates it on first assignment.
 */
using System;
using System.Linq;
using Inventor;

using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using DalreLor;
using PRIBEREN.Model.PlatformObjects;
using AssemblyDocument = Inventor.AssemblyDocument;

namespace Model.Impl.Inventor
{
    partial class DocumentDeleteHandler : IDisposable
    {
        AssemblyDocument _Doc;
        DocumentEvents _Event;

        InvAddinApplication _App;
        /// <summary>
        /// Element resolved on the first before-timing of a deletion and reused by later
        /// before-timings until the next after-timing clears it.
        /// </summary>
        IElementRef _Elevation;
        /// <summary>
        /// Set when a model deletion reported a change; read and cleared on the after-timing.
        /// </summary>
        bool _NeedUpdate;

        internal DocumentDeleteHandler(AssemblyDocument doc, InvAddinApplication app)
        {
            _Doc = doc;
            _App = app;
            _Event = doc.DocumentEvents;
            // From here on, each OnDelete raised by the document reaches OnEntityDeletedEvent
            // until Dispose removes the subscription.
            _Event.OnDelete += OnEntityDeletedEvent;
        }

        /// <summary>
        /// Stops watching the document; later deletions are not passed to the model.
        /// </summary>
        public void Dispose()
        {
            if (_Event != null)
                _Event.OnDelete -= OnEntityDeletedEvent;
            _Event = null;
            // With _Doc null, any event still arriving returns at the first check in
            // OnEntityDeletedEvent.
            _Doc = null;
            _Elevation = null;
        }

        /// <summary>
        /// Wraps the deleted object for the model: a work plane becomes an InvEntity, an occurrence
        /// that ComponentHelper.IsValid accepts becomes an UnknownInvOccurrence, and anything else
        /// gives null.
        /// </summary>
        static IPlatformEntity CreateEntity(Object entity)
        {
            if (entity is WorkPlane plane)
                return new Model.Impl.Inventor.PlatformObjects.InvEntity(plane);
            else if (entity is ComponentOccurrence component && ComponentHelper.IsValid(component))
                return new Model.Impl.Inventor.PlatformObjects.UnknownInvOccurrence(component);

            return null;
        }

        #region Event Handler

        /// <summary>
        /// Runs twice per deletion. Example: deleting an occurrence in an element assembly first
        /// calls this with kBefore, where the model entity is deleted and the handling code becomes
        /// kEventNotHandled. It is then called with kAfter, where the model and document are
        /// updated if that deletion changed the model. Exceptions from either step are logged and
        /// swallowed.
        /// </summary>
        void OnEntityDeletedEvent(Object Entity, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            // Kept for early returns and for component types other than Element and Facade.
            HandlingCode = HandlingCodeEnum.kEventHandled;

            if (_Doc == null)
                return;

            // Occurrences the model already treats as removed are skipped, so they trigger no
            // model deletion or update.
            if (Entity is ComponentOccurrence component && PlatformObjects.InvOccurrence.IsRemoved(component))
                return;

            try
            {
                // The type comes from the watched document's own definition, not from the deleted
                // entity.
                switch (Model.Impl.Inventor.PlatformObjects.InvOccurenceDefinition.GetComponentType(_Doc.ComponentDefinition))
                {
                    case PRIBEREN.Model.Enums.ElementComponentType.Element:
                    case PRIBEREN.Model.Enums.ElementComponentType.Facade:
                        if (BeforeOrAfter == EventTimingEnum.kBefore)
                        {
                            if (_Elevation == null)
                            {
                                // Passing null as the edit document makes UpdateCurrentObject use
                                // _Doc's own definition. The result is null when no element is
                                // built, and the as-cast also gives null for a non-element
                                // instance.
                                _Elevation = (_App.UpdateCurrentObject(null, _Doc)) as IElementRef;
                            }

                            var entity = CreateEntity(Entity);
                            // DeleteEntity's result decides whether the after-step rebuilds; a
                            // false result leaves _NeedUpdate as it was, so an earlier true in the
                            // same batch still counts.
                            if (_Elevation.Source.DeleteEntity(entity))
                                _NeedUpdate = true;

                            HandlingCode = HandlingCodeEnum.kEventNotHandled;
                        }
                        else if (BeforeOrAfter == EventTimingEnum.kAfter)
                        {
                            if (_NeedUpdate)
                            {
                                // The model update and any document update are grouped in one
                                // unidentified transaction; on failure the current transaction is
                                // aborted instead of ended.
                                var transaction = _App.InventorApplication.TransactionManager._StartUnidentifiedTransaction();
                                try
                                {
                                    _Elevation.Source.Update();
                                    // The document is updated only when the host flags it, after
                                    // the model has written its changes.
                                    if (_Doc.RequiresUpdate)
                                    {
                                        _Doc.Update();
                                    }

                                    transaction.End();
                                }
                                catch (System.Exception ex)
                                {
                                    ExceptionLogger.logException(ex);
                                    _App.InventorApplication.TransactionManager.CurrentTransaction.Abort();
                                }

                                // Cleared even after a failure, so a failed update is not retried
                                // on the next deletion.
                                _NeedUpdate = false;

                                HandlingCode = HandlingCodeEnum.kEventNotHandled;
                            }

                            // Cleared on every after-timing so the next deletion resolves the
                            // element again and sees changes made since.
                            _Elevation = null;
                        }

                        break;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
        }

        #endregion Event Handler
    }

    public class DocPropertyStr : DocProperty<string>, IPlatformObjectStringProperty
    {
        internal DocPropertyStr(ComponentDefinition componentDefinition, string name, string value = null)
            : base(name, componentDefinition)
        {
            // A null value leaves the document untouched; a non-null value goes through the Value
            // setter, which creates the property if it does not exist yet.
            if (value != null)
                Value = value;
        }
        /// <summary>
        /// Resolves the owner to its native component definition before the base constructor looks
        /// up the property.
        /// </summary>
        internal DocPropertyStr(string name, PRIBEREN.Model.PlatformObjects.IPlatformObject owner) : base(name, PlatformObjects.InvOccurrenceHelper.NativeDefinition(owner)) { }
    };

    class DocPropertyDouble : DocProperty<double>
    {
        internal DocPropertyDouble(string name, ComponentDefinition componentDefinition)
            : base(name, componentDefinition)
        { }
    };

    /// <summary>
    /// Property that is read from the user defined properties of the component definition's document.
    /// </summary>
    /// <typeparam name="T">Type of the property</typeparam>
    public class DocProperty<T> : IPlatformObjectProperty<T>
    {
        /// <summary>
        /// Name of the host's user-defined property set used by every lookup and creation here.
        /// </summary>
        const string UserDefinedProperties = @"Inventor User Defined Properties";

        /// <summary>
        /// Cached value. The getter returns it without reading the document again, so changes made
        /// to the property outside this object are not seen.
        /// </summary>
        T _InitVal;
        string _Name;
        Property _Property;
        /// <summary>
        /// Holds the set found by Init when that set has no property of this name, so the first
        /// assignment can add to it without a second lookup; null otherwise.
        /// </summary>
        PropertySet _Properties;
        Document _Document;

        protected DocProperty(string name, ComponentDefinition componentDefinition)
        {
            _Name = name;
            _Document = componentDefinition.Document as Document;
            Init(_Document);
        }

        /// <summary>
        /// Linear scan of the set. The first property whose name matches exactly, case included,
        /// wins, and null means no match.
        /// </summary>
        private static Property GetProp(string name, PropertySet props)
        {
            foreach (Property prop in props)
            {
                if (prop.Name == name)
                    return prop;
            }

            return null;
        }

        bool Init(Document document)
        {
            if (document.PropertySets.PropertySetExists(UserDefinedProperties, out object obj))
            {
                if (obj is PropertySet props)
                {
                    _Properties = props;

                    Property prp = GetProp(_Name, _Properties);
                    if (prp != null)
                    {
                        _Property = prp;
                        // This is an unboxing cast, so the stored value must be exactly of type T;
                        // a stored value of another type throws InvalidCastException out of the
                        // constructor.
                        _InitVal = (T)_Property.Value;
                        _Properties = null;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool Exists => _Property != null;

        /// <summary>
        /// Deletes the property from the document and resets the cached value to default(T); a
        /// later assignment recreates it. Does nothing when no property exists.
        /// </summary>
        public void Clear()
        {
            if (_Property != null)
            {
                _Property.Delete();
                _Property = null;
                _InitVal = default(T);
            }
        }

        /// <summary>
        /// Setting a value creates the property, and the user defined set if needed, when the
        /// document has none yet.
        /// </summary>
        public T Value
        {
            get { return _InitVal; }
            set
            {
                if (_Property == null)
                {
                    // Uses the set cached by Init, else the existing user-defined set, else adds
                    // that set to the document.
                    var properties = _Properties ?? (_Document.PropertySets.PropertySetExists(UserDefinedProperties, out object obj)
                        ? obj as PropertySet
                        : _Document.PropertySets.Add(UserDefinedProperties));
                    // Add takes the value first and the name second; the new property is kept so
                    // later assignments write to it directly.
                    _Property = properties.Add(value, _Name);
                    _Properties = null;
                }
                else
                {
                    _Property.Value = value;
                }
                _InitVal = value;
            }
        }
    }
}
