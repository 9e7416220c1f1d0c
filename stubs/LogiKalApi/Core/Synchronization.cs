// Stand-in for the window-construction program's client API: the service proxy and the change events of a phase (Ofcas.Lk.Api.Client.Core).
using System;
using System.Collections.Generic;

namespace Ofcas.Lk.Api.Client.Core
{
    public interface IServiceProxy : IDisposable
    {
        /// <summary>
        /// Starts the program's service; throws when it can't be started.
        /// </summary>
        void Start();

        void Stop();

        IProgramInformationResult GetProgramInformation();
    }

    public interface INotifyingDisposable : IDisposable
    {
        bool IsDisposed { get; }
    }

    public enum SynchronizedAction
    {
        Created,
        Changed
    }

    public interface ISynchronizedEvent
    {
        SynchronizedAction Action { get; }

        /// <summary>
        /// The info of the object the event is about.
        /// </summary>
        object Object { get; }
    }

    public interface ISynchronizedEventsResult : IResult, INotifyingDisposable
    {
        IReadOnlyList<ISynchronizedEvent> SynchronizedEvents { get; }
    }

    /// <summary>
    /// Collects the events of a phase's elevations while the login asked for event
    /// synchronisation; GetEvents hands them out once.
    /// </summary>
    public interface ISynchronizationContainer
    {
        bool EventSynchronizationEnabled { get; }

        IValueResult<bool> HasEvents();

        ISynchronizedEventsResult GetEvents();
    }
}
