/*
 * Wraps one bar definition for display. Its name, times, id, angle and panel thickness limits,
 * type and validity are read-only properties that read through to the wrapped definition each time
 * they are accessed, so they always reflect the definition's current state.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter
{
    public class BarDefinitionVM : BaseVM
    {
        #region Constructors

        public BarDefinitionVM(IBarDefinition barDefinition)
        {
            Definition = barDefinition;
        }

        #endregion



        #region Properties

        public string Name => Definition.Name;
        
        public IBarDefinition Definition { get; }

        public System.DateTime ChangedTime => Definition.ChangedTime;

        public System.DateTime CreatedTime => Definition.CreatedTime;

        public BarDefinitionID Id => Definition.Id;

        public Degree AngleMin => Definition.AngleMin;

        public Degree AngleMax => Definition.AngleMax;

        public Millimeter PanelThicknessMin => Definition.PanelThicknessMin;

        public Millimeter PanelThicknessMax => Definition.PanelThicknessMax;

        public BarDefinitionType Type => Definition.Type;

        /// <summary>
        /// Calls IsValid on every read, so the result is never cached and can change if the
        /// definition changes.
        /// </summary>
        public bool Valid => Definition.IsValid();


        #endregion



        #region Methods
        

        /// <summary>
        /// Two wrappers are equal when their wrapped definitions are equal by the definition's own
        /// Equals; null or any object that is not a BarDefinitionVM gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as BarDefinitionVM;
            if (that == null)
                return false;
            return Definition.Equals(that.Definition);
        }

        /// <summary>
        /// Matches on Id alone, so a different definition object with the same Id still returns
        /// this wrapper; any other Id returns null.
        /// </summary>
        public BarDefinitionVM FindItem(IBarDefinition barDefinition)
        {
            if (barDefinition.Id == Definition.Id)
            {
                return this;
            }
            return null;
        }


        #endregion






    }
}
