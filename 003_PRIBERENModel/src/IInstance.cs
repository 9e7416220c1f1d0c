/*
 * Contract for a model instance: its definition and generic definition data, description and
 * definition-hash creation, machining and body updates, and platform object generation.
 */
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;

namespace PRIBEREN.Model
{
    public interface IInstance
    {
        IInstanceDefinition Definition { get; }

        IGenData DefinitionGenData { get; }
        /// <summary>
        /// Write-only: no getter is declared, so comments cannot be read back through this
        /// interface.
        /// </summary>
        string Comments { set; }

        string CreateDescription();

        void UpdateMachinings();
        void UpdateBody();

        IPlatformObject Generate();

        bool FirstNameWithIndex { get; }

		string CalculateDefinitionHash();

        string DisplayNameOriginal { get; }


        UpdateProgressEventHandler OnUpdateProgress { get; set; }
    }
}
