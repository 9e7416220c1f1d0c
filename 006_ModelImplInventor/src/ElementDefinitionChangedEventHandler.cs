/*
 * Declares the callback that reports an element together with its new definition hash.
 */
using PRIBEREN.Model;

namespace Model.Impl.Inventor
{
    public delegate void ElementDefinitionChangedEventHandler(
        IElement sender,
        string newDefinitionHash);
}
