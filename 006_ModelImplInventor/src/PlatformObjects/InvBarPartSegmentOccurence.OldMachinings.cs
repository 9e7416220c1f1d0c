/*
 * Rebuilds the machinings of a bar segment from the client features of its part definition. A
 * factory made for the segment's model object turns each feature's stored data into a machining,
 * which is then bound to that feature.
 */
using System.Collections.Generic;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.Machinings;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Machinings;

namespace Model.Impl.Inventor.PlatformObjects
{
	// Part of the older machining generation (006 Machinings.Factory over 003's SimpleBarPartSegmentImpl); kept out of the build.
	public partial class InvBarPartSegmentOccurence
	{
		public List<IMachining> GetMachinings()
		{
			var res = new List<IMachining>();

			// Any other kind of model object gives an empty list.
			if (ModelObject is SimpleBarPartSegmentImpl platformObject)
			{
				var factory = Model.Impl.Inventor.Machinings.Factory.Create(platformObject);

				foreach (ClientFeature feature in NativeDefinition.Features.ClientFeatures)
				{
					var genData = AttributeHelper.GetGenData(feature, false);

					if (factory.Create(genData) is Machining machining)
					{
						machining.ClientFeature = feature;
						res.Add(machining);
					}
				}
			}

			return res;
		}


		/// <summary>
		/// Builds a new factory on every read; a model object of another type is passed on as null.
		/// </summary>
		public IFactory MachiningsFactory =>
			Factory.Create(ModelObject as SimpleBarPartSegmentImpl);
	}
}
