/*
 * Abstract command view model with no members of its own, serving as the common base that
 * CreateInsertUnitVM and EditInsertUnitVM both extend.
 */
using PRIBEREN.Model;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.GeometryModel;
using PRIBEREN.ViewModels.ModelApp;
using PRIBEREN.Model.ConstructionContainers;
using PRIBEREN.Model.DynamicManagers.UnitCreationManagers;
using SystemAlias = System;
using PRIBEREN.ViewModels.Modeler.Enums;
using PRIBEREN.Model.EditACIS3DSpaces;
using PRIBEREN.Model.DynamicManagers;
using PRIBEREN.ViewModels.BVObjects;
using PRIBEREN.ERPSystems;
using PRIBEREN.ViewModels.FramingSupports.FramingGroups;
using PRIBEREN.ViewModels.GeometryModel.AdaptableGeometries;
using PRIBEREN.ViewModels.Utils;
using PRIBEREN.ViewModels.Controls;
using System.Windows.Controls;
using PRIBEREN.ViewModels.Geometries;
using PRIBEREN.ERPWrappers;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.Modeler;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ERPSystems.FramingCatalog;
using PRIBEREN.ERPSystems.FramingSupports;

namespace PRIBEREN.ViewModels.CommandVMs.InsertUnit
{
  /// <summary>
  /// Adds nothing to CommandVM; the create and edit subclasses supply the OnApply behaviour.
  /// </summary>
  public abstract class InsertUnitVM : CommandVM
  {
  }
}
