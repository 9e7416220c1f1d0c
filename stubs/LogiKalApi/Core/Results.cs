// Stand-in for the window-construction program's client API: the results its calls return (Ofcas.Lk.Api.Client.Core).
using System;
using System.Collections.Generic;
using System.IO;

namespace Ofcas.Lk.Api.Client.Core
{
    public enum OperationCode
    {
        Success,
        Error,
        FailedWithException
    }

    public interface IResult : IDisposable
    {
        OperationCode OperationCode { get; }
    }

    /// <summary>
    /// Answer of a Can... check or of a finished operation.
    /// </summary>
    public interface IOperationInfo : IResult
    {
    }

    /// <summary>
    /// An object of the program: login scope, project centre, project, phase, elevation.
    /// </summary>
    public interface ICoreObject
    {
    }

    public interface ICoreObjectResult<out T> : IResult where T : ICoreObject
    {
        /// <summary>
        /// Null unless OperationCode is Success.
        /// </summary>
        T CoreObject { get; }
    }

    /// <summary>
    /// An object found anywhere in the hierarchy of project centres.
    /// </summary>
    public interface ICoreObjectHierarchyResult<out T> : ICoreObjectResult<T> where T : ICoreObject
    {
    }

    public interface ICoreObjectsResult<out T> : IResult where T : ICoreObject
    {
        IReadOnlyList<ICoreObjectResult<T>> CoreObjectResults { get; }
    }

    public interface ICoreInfoResult<out T> : IResult
    {
        T CoreInfo { get; }
    }

    public interface IValueResult<out T> : IResult
    {
        T Value { get; }
    }

    public interface IStreamResult : IResult
    {
        Stream Stream { get; }
    }

    /// <summary>
    /// An operation begun with a Begin... call, to be finished with the matching End... call.
    /// </summary>
    public interface ISynchronizedOperation
    {
    }

    public interface ISynchronizedOperationResult : IResult
    {
        ISynchronizedOperation SynchronizedOperation { get; }
    }

    public interface IProgramInformationResult : IResult
    {
    }
}
