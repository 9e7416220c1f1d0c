/*
 * Loads the whole tree of project centers, projects and phases that the login scope exposes and
 * caches each result and object in lists held by the instance. Run triggers one load and ignores
 * whether it succeeded. It then loops without end, checking each loaded phase's synchronization
 * container once a second and printing a line for each one that is disposed. Every list is filled
 * only by the loader, which clears them first.
 */
using Ofcas.Lk.Api.Client.Core;
using Ofcas.Lk.Api.Client.Ui;
using Ofcas.Lk.Api.Shared;
using PRIBEREN.LogiKal.Interfaces;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.ApiV3 {

  /// <summary>
  /// api v3 version of LogiKal Environment
  /// </summary>
  public class CppLogiKalEnvironment {

    private IList<ICoreObjectResult<ICoreObject>> g_pProjectCenterCoreObjectResult;

    private IList<ICoreObjectResult<ICoreObject>> g_pProjectUiCoreObjectResult;

    private IList<ICoreObjectResult<ICoreObject>> g_pPhaseUiCoreObjectResult;

    private IList<ICoreObjectResult<ICoreObject>> g_pElevationCoreObjectResult;

    private IList<ICoreObjectResult<ICoreObject>> g_pLoginCoreObjectResult;

    /// <summary>
    /// Holds one entry per project center, in the same order as g_projectCenterUiList, with that
    /// center's child project infos.
    /// </summary>
    private IList<IList<IBaseProjectInfo>> g_allProjectCenterInfoList;

    private IList<IProjectCenterInfo> g_projectCenterInfos;

    private IList<IBaseProjectInfo> g_projectInfos;

    private IServiceProxy g_pServiceProxy;

    private ILoginScopeUi g_pLoginScopeUi;

    private IProjectCenterUi g_pTopProjectCenterUi;

    private IList<IProjectCenterUi> g_projectCenterUiList;

    private IList<IProjectUi> g_projectUiList;

    /// <summary>
    /// Filled depth-first: all phases of the first project come before those of the next. With 2
    /// centers, 3 projects each and 2 phases per project, it ends with 12 entries.
    /// </summary>
    private IList<IPhaseUi> g_mappedPhaseUiList;

    /// <summary>
    /// Holds one container per entry of g_mappedPhaseUiList, at the same index, as read at load
    /// time.
    /// </summary>
    private IList<ISynchronizationContainer> g_phaseSyncList;

    /// <summary>
    /// Initializes a new instance of the <see cref="CppLogiKalEnvironment"/> class.
    /// </summary>
    /// <param name="loginscope">The loginscope.</param>
    public CppLogiKalEnvironment(ICoreObjectResult<ILoginScopeUi> loginscope) {
      g_pProjectCenterCoreObjectResult = new List<ICoreObjectResult<ICoreObject>>();
      g_pProjectUiCoreObjectResult = new List<ICoreObjectResult<ICoreObject>>();
      g_pPhaseUiCoreObjectResult = new List<ICoreObjectResult<ICoreObject>>();
      g_pElevationCoreObjectResult = new List<ICoreObjectResult<ICoreObject>>();
      g_pLoginCoreObjectResult = new List<ICoreObjectResult<ICoreObject>>();
      g_allProjectCenterInfoList = new List<IList<IBaseProjectInfo>>();
      g_projectCenterInfos = new List<IProjectCenterInfo>();
      g_projectInfos = new List<IBaseProjectInfo>();
      g_projectCenterUiList = new List<IProjectCenterUi>();
      g_projectUiList = new List<IProjectUi>();
      g_mappedPhaseUiList = new List<IPhaseUi>();
      g_phaseSyncList = new List<ISynchronizationContainer>();
      // Only the login scope object is kept, and all later loading goes through it.
      g_pLoginScopeUi = loginscope.CoreObject;
    }

    /// <summary>
    /// Returns false at the first Error result and leaves the lists holding what was added up to
    /// that point, so callers see partly loaded state. Returns true once every center, project and
    /// phase has been fetched.
    /// </summary>
    private bool logi3GetProjectsAll() {
      g_projectInfos.Clear();
      g_projectUiList.Clear();
      g_projectCenterInfos.Clear();
      g_pProjectCenterCoreObjectResult.Clear();
      g_pProjectUiCoreObjectResult.Clear();
      g_pPhaseUiCoreObjectResult.Clear();
      g_projectCenterUiList.Clear();
      g_allProjectCenterInfoList.Clear();
      g_mappedPhaseUiList.Clear();
      g_phaseSyncList.Clear();
      g_projectCenterInfos = g_pLoginScopeUi.ProjectCenterInfos;
      foreach (IProjectCenterInfo projectCenterInfo in g_projectCenterInfos) {
        ICoreObjectResult<IProjectCenterUi> projectCenterUiObjectResult = g_pLoginScopeUi.GetProjectCenter(projectCenterInfo);
        // A failed project center stops loading before its result is stored. Project and phase
        // results below are stored first and checked after.
        if (projectCenterUiObjectResult.OperationCode == OperationCode.Error) {
          return false;
        }

        g_pProjectCenterCoreObjectResult.Add(projectCenterUiObjectResult);
        if (projectCenterUiObjectResult.OperationCode == OperationCode.Error) {
          return false;
        }

        IProjectCenterUi projectCenterUi = projectCenterUiObjectResult.CoreObject;
        g_projectCenterUiList.Add(projectCenterUi);

        IList<IBaseProjectInfo> baseProjectInfos = projectCenterUi.ChildrenInfos;
        g_allProjectCenterInfoList.Add(baseProjectInfos);
        foreach (IBaseProjectInfo projectInfo in baseProjectInfos) {
          g_projectInfos.Add(projectInfo);
          ICoreObjectResult<IProjectUi> projectUiCoreObjectResult = projectCenterUi.GetChild(projectInfo);
          g_pProjectUiCoreObjectResult.Add(projectUiCoreObjectResult);
          if (projectUiCoreObjectResult.OperationCode == OperationCode.Error) {
            return false;
          }

          IProjectUi projectUi = projectUiCoreObjectResult.CoreObject;

          IList<IPhaseInfo> phaseInfos = projectUi.ChildrenInfos;

          g_projectUiList.Add(projectUi);

          foreach (IPhaseInfo phaseInfo in phaseInfos) {
            ICoreObjectResult<IPhaseUi> phaseUiResult = projectUi.GetChild(phaseInfo);
            g_pPhaseUiCoreObjectResult.Add(phaseUiResult);
            if (phaseUiResult.OperationCode == OperationCode.Error) {
              return false;
            }

            IPhaseUi phaseUi = phaseUiResult.CoreObject;
            g_mappedPhaseUiList.Add(phaseUi);

            g_phaseSyncList.Add(phaseUi.SynchronizationContainer);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Runs the load once, then polls forever on the calling thread.
    /// </summary>
    public void Run() {
      logi3GetProjectsAll();
      while (true) {
        foreach (var phase in g_mappedPhaseUiList) {
          // Reads each phase's current container rather than the cached g_phaseSyncList. A
          // disposed container is reported again on every pass.
          if ((phase.SynchronizationContainer as INotifyingDisposable).IsDisposed) {
            Console.WriteLine("the item has been disposed.");
          }
        }
        System.Threading.Thread.Sleep(1000);
      }
    }
  }
}
