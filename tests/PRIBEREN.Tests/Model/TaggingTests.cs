/*
 * Checks that the tag calculator gives equal bar part segments one shared tag and counts numbers
 * only for distinct parts. The segments are transparent proxies that answer only the Tag property,
 * and the comparer treats two parts as equal when their shape strings match.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms.Tagging;
using Xunit;

namespace PRIBEREN.Tests.Model
{
    public class TaggingTests
    {
        /// <summary>
        /// A bar part segment that only keeps its tag and a shape name the comparer looks at.
        /// </summary>
        private sealed class Segment : RealProxy
        {
            internal readonly string Shape;
            private Tag _Tag;

            private Segment(string shape) : base(typeof(IBarPartSegment)) { Shape = shape; }

            internal static IBarPartSegment Of(string shape) => (IBarPartSegment)new Segment(shape).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                // Any member other than the Tag getter and setter throws NotSupportedException
                // with the member's name, so the test fails if the calculator reads more. The
                // getter returns the stored tag, and the setter returns null.
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "set_Tag")
                    _Tag = (Tag)call.Args[0];
                else if (call.MethodName != "get_Tag")
                    throw new NotSupportedException(call.MethodName);
                return new ReturnMessage(call.MethodName == "get_Tag" ? _Tag : null, null, 0, call.LogicalCallContext, call);
            }
        }

        private sealed class ShapeComparer : IPartComparer
        {
            /// <summary>
            /// GetRealProxy recovers the Segment behind each transparent proxy, which gives access
            /// to its shape string.
            /// </summary>
            public bool AreEqual(IPart part1, IPart part2) =>
                ((Segment)RemotingServices.GetRealProxy(part1)).Shape == ((Segment)RemotingServices.GetRealProxy(part2)).Shape;
        }

        [Fact]
        public void EqualPartsShareOneTagAndNumbersCountOnlyDistinctParts()
        {
            var a = Segment.Of("50x30");
            var b = Segment.Of("60x30");
            var c = Segment.Of("50x30");
            // Prefix P starts at 1. Two distinct shapes take 1 and 2, which leaves 3 as the next
            // free number.
            var prefixes = new Dictionary<string, int> { { "P", 1 } };

            // The cut-class and extended tagging lists are empty, so only the comparer separates
            // the parts.
            TaggingCalculator.CalculateBarTags(new List<IBarPartSegment> { a, b, c }, new List<CutClassTagging>(), new List<ExtendedTagging>(),
                prefixes, TaggingMode.All, false, new ShapeComparer());

            Assert.Equal(new Tag("P", 1), a.Tag);
            Assert.Equal(new Tag("P", 2), b.Tag);
            Assert.Equal(a.Tag, c.Tag);
            Assert.Equal(3, prefixes["P"]);
        }
    }
}
