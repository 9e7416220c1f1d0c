/*
 * Holds the platform factory used to create and read platform objects, and renames sibling
 * instances to their computed display names without giving one name to two instances at once.
 */
using PRIBEREN.Model.PlatformObjects;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model
{
	public static class InstanceHelper
	{
		public static IPlatformObjectsFactory PlatformFactory { get; set; } = null!;

		/// <summary>
		/// An instance whose wanted name is free is renamed at once. Otherwise it and each holder
		/// of the next wanted name are stacked until a free name or an already stacked instance is
		/// reached, and that stacked instance is renamed at once; the stack is then renamed last
		/// in, first out. Example: A wants B's name and B wants the free X, so B becomes X before A
		/// takes B's old name. Duplicate current names make ToDictionary throw.
		/// </summary>
		public static void UpdateDisplayNames(IReadOnlyCollection<IInstanceRef> instances)
		{
			var namePairs = instances.ToDictionary(s => s.DisplayName, s => s);
			var invalidPairs = new Stack<IInstanceRef>();
			foreach (var instance in instances)
			{
				if (invalidPairs.Contains(instance))
				{
					continue;
				}

				var calcedDispName = instance.CreateDisplayName();
				var curDisplName = instance.DisplayName;
				if (curDisplName == calcedDispName)
				{
					continue;
				}

				if (!namePairs.ContainsKey(calcedDispName))
				{
					instance.UpdateDisplayName();
					namePairs.Remove(curDisplName);
					continue;
				}

				invalidPairs.Push(instance);
				while (namePairs.ContainsKey(calcedDispName))
				{
					var anotherInstance = namePairs[calcedDispName];
					if (invalidPairs.Contains(anotherInstance))
					{
						anotherInstance.UpdateDisplayName();
						break;
					}

					invalidPairs.Push(anotherInstance);
					calcedDispName = anotherInstance.CreateDisplayName();
				}
			}

			while (invalidPairs.Count > 0)
			{
				invalidPairs.Pop().UpdateDisplayName();
			}
		}
	}
}
