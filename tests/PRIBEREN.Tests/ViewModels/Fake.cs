using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace PRIBEREN.Tests.ViewModels
{
    /// <summary>
    /// An object of interface T that records every call; members answer what Returns set for
    /// their name, else the default of their type. For model objects that only the platform
    /// (the host program) can make.
    /// </summary>
    internal sealed class Fake<T> : RealProxy
    {
        private readonly Dictionary<string, Func<object[], object>> _Answers = new Dictionary<string, Func<object[], object>>();

        internal Fake() : base(typeof(T)) { }

        internal T Object => (T)GetTransparentProxy();

        internal List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        internal Fake<T> Returns(string member, object value) => Returns(member, args => value);

        internal Fake<T> Returns(string member, Func<object[], object> answer)
        {
            _Answers[member] = answer;
            return this;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Collections compare the object by identity, as they do the model's objects.
            if (call.MethodName == nameof(Equals))
                return new ReturnMessage(ReferenceEquals(GetTransparentProxy(), call.Args[0]), null, 0, call.LogicalCallContext, call);
            if (call.MethodName == nameof(GetHashCode))
                return new ReturnMessage(GetHashCode(), null, 0, call.LogicalCallContext, call);
            var name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            Calls.Add((name, call.Args));
            var type = ((MethodInfo)call.MethodBase).ReturnType;
            object result = _Answers.TryGetValue(name, out var answer) ? answer(call.Args)
                : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
