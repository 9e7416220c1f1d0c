// Stand-in for the window-construction program's client API: the result objects it hands out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ofcas.Lk.Api.Client.Core;

namespace Ofcas.Lk.Api.Client.Local
{
    internal class Result : IOperationInfo, IProgramInformationResult, INotifyingDisposable
    {
        internal Result(OperationCode operationCode)
        {
            OperationCode = operationCode;
        }

        internal static Result Of(bool success)
        {
            return new Result(success ? OperationCode.Success : OperationCode.Error);
        }

        public OperationCode OperationCode { get; }

        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    internal class CoreObjectResult<T> : Result, ICoreObjectHierarchyResult<T> where T : class, ICoreObject
    {
        internal CoreObjectResult(T coreObject, OperationCode failure = OperationCode.Error)
            : base(coreObject != null ? OperationCode.Success : failure)
        {
            CoreObject = coreObject;
        }

        public T CoreObject { get; }
    }

    internal class CoreObjectsResult<T> : Result, ICoreObjectsResult<T> where T : class, ICoreObject
    {
        internal CoreObjectsResult(bool success, IEnumerable<T> coreObjects)
            : base(success ? OperationCode.Success : OperationCode.Error)
        {
            CoreObjectResults = coreObjects.Select(o => (ICoreObjectResult<T>)new CoreObjectResult<T>(o)).ToList().AsReadOnly();
        }

        public IReadOnlyList<ICoreObjectResult<T>> CoreObjectResults { get; }
    }

    internal class CoreInfoResult<T> : Result, ICoreInfoResult<T> where T : class
    {
        internal CoreInfoResult(T coreInfo) : base(coreInfo != null ? OperationCode.Success : OperationCode.Error)
        {
            CoreInfo = coreInfo;
        }

        public T CoreInfo { get; }
    }

    internal class ValueResult<T> : Result, IValueResult<T>
    {
        internal ValueResult(OperationCode operationCode, T value) : base(operationCode)
        {
            Value = value;
        }

        public T Value { get; }
    }

    internal class StreamResult : Result, IStreamResult
    {
        internal StreamResult(Stream stream) : base(stream != null ? OperationCode.Success : OperationCode.Error)
        {
            Stream = stream;
        }

        public Stream Stream { get; }

        public override void Dispose()
        {
            Stream?.Dispose();
            base.Dispose();
        }
    }

    internal class SynchronizedOperationResult : Result, ISynchronizedOperationResult
    {
        internal SynchronizedOperationResult(ISynchronizedOperation operation)
            : base(operation != null ? OperationCode.Success : OperationCode.Error)
        {
            SynchronizedOperation = operation;
        }

        public ISynchronizedOperation SynchronizedOperation { get; }
    }

    internal class SynchronizedEvent : ISynchronizedEvent
    {
        internal SynchronizedEvent(SynchronizedAction action, object obj)
        {
            Action = action;
            Object = obj;
        }

        public SynchronizedAction Action { get; }

        public object Object { get; }
    }

    internal class SynchronizedEventsResult : Result, ISynchronizedEventsResult
    {
        internal SynchronizedEventsResult(OperationCode operationCode, IList<ISynchronizedEvent> events) : base(operationCode)
        {
            SynchronizedEvents = events.ToList().AsReadOnly();
        }

        public IReadOnlyList<ISynchronizedEvent> SynchronizedEvents { get; }
    }

    internal class SynchronizationContainer : ISynchronizationContainer, INotifyingDisposable
    {
        private readonly List<ISynchronizedEvent> _Events = new List<ISynchronizedEvent>();

        internal SynchronizationContainer(bool eventSynchronizationEnabled)
        {
            EventSynchronizationEnabled = eventSynchronizationEnabled;
        }

        public bool EventSynchronizationEnabled { get; }

        public bool IsDisposed { get; private set; }

        internal void Add(SynchronizedAction action, object obj)
        {
            if (EventSynchronizationEnabled && !IsDisposed)
                _Events.Add(new SynchronizedEvent(action, obj));
        }

        public IValueResult<bool> HasEvents()
        {
            return new ValueResult<bool>(IsDisposed ? OperationCode.Error : OperationCode.Success, _Events.Count > 0);
        }

        public ISynchronizedEventsResult GetEvents()
        {
            var result = new SynchronizedEventsResult(IsDisposed ? OperationCode.Error : OperationCode.Success, _Events);
            _Events.Clear();
            return result;
        }

        public void Dispose()
        {
            _Events.Clear();
            IsDisposed = true;
        }
    }
}
