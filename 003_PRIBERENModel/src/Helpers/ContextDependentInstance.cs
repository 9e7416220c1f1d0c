/*
 * Pairs an instance reference with the element reference that gives it context, so that two pairs
 * are equal only when both parts match. The abstract base stores both references and supplies
 * equality, hashing and operators, while the generic subclass exposes Reference as T and converts
 * from a tuple.
 */
using System;
using System.Collections.Generic;

namespace PRIBEREN.Model.Helpers {
	public class ContextDependentInstance<T> : ContextDependentInstance where T : IInstanceRef {
		/// <summary>
		/// The cast holds because the constructor only accepts a T.
		/// </summary>
		public new T Reference => (T)base.Reference;

		public ContextDependentInstance(T instance, IElementRef context) : base(instance, context) {
		}

		/// <summary>
		/// Lets an (instance, context) tuple be passed wherever ContextDependentInstance&lt;T&gt;
		/// is expected.
		/// </summary>
		public static implicit operator ContextDependentInstance<T>((T instance, IElementRef context) values) {
			return new(values.instance, values.context);
		}
	}

	public abstract class ContextDependentInstance : IEquatable<ContextDependentInstance> {
		public static ContextDependentInstance<T> Create<T>(T instance, IElementRef context) where T : IInstanceRef {
			return new ContextDependentInstance<T>(instance, context);
		}

		public IInstanceRef Reference { get; private set; }

		public IElementRef Context { get; private set; }

		protected ContextDependentInstance(IInstanceRef instance, IElementRef context) {
			Reference = instance;
			Context = context;
		}

		public override bool Equals(object? obj) {
			return Equals(obj as ContextDependentInstance);
		}

		public bool Equals(ContextDependentInstance other) {
			return other != null &&
				   EqualityComparer<IInstanceRef>.Default.Equals(Reference, other.Reference) &&
				   EqualityComparer<IElementRef>.Default.Equals(Context, other.Context);
		}

		public override int GetHashCode() {
			// Mixes both parts so pairs that are Equal also hash alike.
			int hashCode = 1869415782;
			hashCode = hashCode * -1521134295 + EqualityComparer<IInstanceRef>.Default.GetHashCode(Reference);
			hashCode = hashCode * -1521134295 + EqualityComparer<IElementRef>.Default.GetHashCode(Context);
			return hashCode;
		}

		public static bool operator ==(ContextDependentInstance? left, ContextDependentInstance? right) {
			// The default comparer treats two nulls as equal and one null as unequal before it
			// calls Equals.
			return EqualityComparer<ContextDependentInstance>.Default.Equals(left, right);
		}

		public static bool operator !=(ContextDependentInstance left, ContextDependentInstance right) {
			return !(left == right);
		}
	}
}
