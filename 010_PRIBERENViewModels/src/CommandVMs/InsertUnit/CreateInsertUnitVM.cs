/*
 * Abstract base for the create variant of the insert-unit command, sitting between InsertUnitVM
 * and concrete creators; its only member makes applying succeed.
 */
using PRIBEREN.ERPWrappers;
using PRIBEREN.GeometryModel;
using PRIBEREN.Model;
using PRIBEREN.Model.ConstructionContainers;
using PRIBEREN.Model.DynamicManagers;
using PRIBEREN.Model.DynamicManagers.UnitCreationManagers;
using PRIBEREN.Model.EditACIS3DSpaces;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.BVObjects;
using PRIBEREN.ViewModels.Controls;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.FramingSupports.FramingGroups;
using PRIBEREN.ViewModels.Geometries;
using PRIBEREN.ViewModels.GeometryModel.AdaptableGeometries;
using PRIBEREN.ViewModels.ModelApp;
using PRIBEREN.ViewModels.Modeler;
using PRIBEREN.ViewModels.Utils;
using System;
using System.Windows.Controls;

namespace PRIBEREN.ViewModels.CommandVMs.InsertUnit
{
  public abstract class CreateInsertUnitVM : InsertUnitVM
  {
    /// <summary>
    /// Returns true without doing any work, so a subclass that doesn't override it reports success
    /// on every apply.
    /// </summary>
    protected override Boolean OnApply() => true;
  }
}
