// Stand-in for the window-construction program's client API: its objects as the client sees them (Ofcas.Lk.Api.Client.Ui).
using System;
using System.Collections.Generic;
using System.IO;
using Ofcas.Lk.Api.Client.Core;

namespace Ofcas.Lk.Api.Client.Ui
{
    public interface IServiceProxyUi : IServiceProxy
    {
        /// <summary>
        /// Parameters: PROGRAM_MODE (required), APPLICATION_HANDLE, ENABLE_EVENT_SYNCHRONIZATION.
        /// FailedWithException when the service is not started.
        /// </summary>
        ICoreObjectResult<ILoginScopeUi> Login(IDictionary<string, object> loginParameters);
    }

    public interface IServiceProxyUiResult : IResult
    {
        IServiceProxyUi ServiceProxyUi { get; }
    }

    public interface IRunnableProgram
    {
        int Id { get; }
    }

    public interface IRunnableProgramsResult : IResult
    {
        IReadOnlyList<IRunnableProgram> LoginRunnablePrograms { get; }
    }

    public interface ILoginScopeUi : ICoreObject
    {
        void Logout();

        IList<IProjectCenterInfo> ProjectCenterInfos { get; }

        ICoreObjectResult<IProjectCenterUi> GetProjectCenter(IProjectCenterInfo projectCenterInfo);

        ICoreObjectHierarchyResult<IProjectUi> GetProjectByGuid(Guid projectGuid);

        ICoreObjectResult<IElevationUi> SelectElevation();

        IRunnableProgramsResult GetRunnablePrograms();

        /// <summary>
        /// Runs a program; it writes its result to the file named by the option
        /// LOGIN_SCOPE_PROGRAM_FILE_NAME.
        /// </summary>
        ISynchronizedOperationResult BeginShow(IRunnableProgram program, IDictionary<string, object> options);
    }

    public interface IProjectCenterUi : ICoreObject
    {
        IProjectCenterInfo Info { get; }

        IList<IBaseProjectInfo> ChildrenInfos { get; }

        ICoreObjectResult<IProjectUi> GetChild(IBaseProjectInfo projectInfo);

        IProjectCenterContainerUi ProjectCenterContainer { get; }
    }

    /// <summary>
    /// The project centres below a project centre.
    /// </summary>
    public interface IProjectCenterContainerUi : ICoreObject
    {
        IList<IProjectCenterInfo> ChildrenInfos { get; }

        ICoreObjectResult<IProjectCenterUi> GetChild(IProjectCenterInfo projectCenterInfo);
    }

    public interface IProjectUi : ICoreObject
    {
        IBaseProjectInfo Info { get; }

        IList<IPhaseInfo> ChildrenInfos { get; }

        ICoreObjectResult<IPhaseUi> GetChild(IPhaseInfo phaseInfo);

        ICoreObjectsResult<IPhaseUi> GetChildren();

        IOperationInfo CanGetNextPositionNumber();

        IValueResult<string> GetNextPositionNumber();
    }

    public interface IPhaseUi : ICoreObject
    {
        IPhaseInfo Info { get; }

        IProjectUi Parent { get; }

        IList<IElevationInfo> ChildrenInfos { get; }

        ICoreObjectResult<IElevationUi> GetChild(IElevationInfo elevationInfo);

        ICoreObjectsResult<IElevationUi> GetChildren();

        ISynchronizationContainer SynchronizationContainer { get; }

        /// <summary>
        /// Options: ELEVATION_NAME, ELEVATION_USERDESCRIPTION, ELEVATION_AMOUNT, FILEPATH_STREAM.
        /// </summary>
        IOperationInfo CanBeginCreateChild(IDictionary<string, object> options);

        /// <summary>
        /// Reads the elevation's 3D data from the stream at once; the stream may be closed before
        /// EndCreateChild.
        /// </summary>
        ISynchronizedOperation BeginCreateChild(IDictionary<string, object> options, Stream elevationData);

        ICoreInfoResult<IElevationInfo> EndCreateChild(ISynchronizedOperation operation);
    }

    public interface IElevationUi : ICoreObject
    {
        IElevationInfo Info { get; }

        IPhaseUi Parent { get; }

        IOperationInfo CanGet3D(IDictionary<string, object> options);

        IStreamResult Get3D(IDictionary<string, object> options);

        IOperationInfo CanShow();

        IOperationInfo CanShow(Stream bounds);

        ISynchronizedOperationResult BeginShow();

        ISynchronizedOperationResult BeginShow(Stream bounds);

        IOperationInfo EndShow(ISynchronizedOperation operation);

        /// <summary>
        /// Key: ELEVATION_AMOUNT (above 0).
        /// </summary>
        IOperationInfo Edit(string key, object value);
    }
}
