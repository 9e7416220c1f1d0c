/*
 * Lets a view pick one material for a geometry profile and a part profile together, shown with a
 * colour brush. The selection starts from the part profile's material, or from the geometry
 * profile's when the part profile or its material is null, and each change is written to whichever
 * profiles are present.
 */
using System.Collections.Generic;

using System.Windows.Media;

using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public class ProfileMaterialPair : BaseVM
    {
        /// <summary>
        /// One shared list of choices for all pairs, assigned from within this assembly.
        /// </summary>
        public static IReadOnlyCollection<Material> Materials { get; internal set; }

        private Material _SelectedMaterial;
        private readonly MaterialProfile _GeometryProfile;
        private readonly MaterialProfile _PartProfile;

        public ProfileMaterialPair(MaterialProfile geometryProfile, MaterialProfile partProfile, Brush profileColor)
        {
            _GeometryProfile = geometryProfile;
            _PartProfile = partProfile;
            ProfileColor = profileColor;
            // Goes through the setter, so a non-null result is written to both profiles at once,
            // e.g. the geometry profile takes the part profile's material; a null result leaves
            // both unchanged.
            SelectedMaterial = partProfile?.Material ?? geometryProfile?.Material;
        }

        public Material SelectedMaterial
        {
            get
            {
                return _SelectedMaterial;
            }
            set
            {
                if (_SelectedMaterial != value)
                {
                    _SelectedMaterial = value;
                    // Either profile may be null; only the non-null ones receive the new material.
                    if (_GeometryProfile != null)
                        _GeometryProfile.Material = value;
                    if (_PartProfile != null)
                        _PartProfile.Material = value;
                    NotifyPropertyChanged("SelectedMaterial");
                }
            }
        }

        public Brush ProfileColor { get; }
    }
}
