/*
 * Abstract base for the edit variant of the insert-unit command; like CreateInsertUnitVM, it only
 * overrides OnApply.
 */
using PRIBEREN.GeometryModel;
using PRIBEREN.Model;
using PRIBEREN.Model.ConstructionContainers;
using PRIBEREN.Model.DynamicManagers;
using PRIBEREN.Model.DynamicManagers.UnitCreationManagers;
using PRIBEREN.Model.EditACIS3DSpaces;
using PRIBEREN.ViewModels.BVObjects;
using PRIBEREN.ViewModels.Controls;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.FramingSupports.FramingGroups;
using PRIBEREN.ViewModels.Geometries;
using PRIBEREN.ViewModels.GeometryModel.AdaptableGeometries;
using PRIBEREN.ViewModels.ModelApp;
using PRIBEREN.ViewModels.Modeler;
using PRIBEREN.ViewModels.Utils;
using System;

namespace PRIBEREN.ViewModels.CommandVMs.InsertUnit
{
  public abstract class EditInsertUnitVM : InsertUnitVM
  {
    /// <summary>
    /// Returns true unconditionally; subclasses override it to add work when applying an edit.
    /// </summary>
    protected override Boolean OnApply() => true;
  }
}
