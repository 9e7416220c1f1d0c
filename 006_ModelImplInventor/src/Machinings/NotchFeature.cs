/*
 * Groups notch extrusions into one notch client feature through a single shared factory instance.
 * Both overloads return null on empty input and unsuppress the features. They then build a client
 * feature and rename it with the notch display text.
 */
using Inventor;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.Impl.Inventor.Machinings
{
  internal class NotchFeature : PartFeature
  {
    private NotchFeature() : base(FeatureType.Notch) { }

    internal static readonly NotchFeature Factory = new NotchFeature();

    internal ClientFeature Create(List<Tuple<PlanarSketch, ExtrudeFeature>> data)
    {
      if (data == null || data.Count == 0)
        return null;

      var comDef = data.First().Item1.Parent as ComponentDefinition;

      // The sketches are gathered into a transient Inventor object collection.
      var tempColl = (comDef.Application as global::Inventor.Application).TransientObjects.CreateObjectCollection();
      foreach (var tuple in data)
      {
        tuple.Item2.Suppressed = false;
        tempColl.Add(tuple.Item1);
      }
      // The client feature spans from the first pair's extrusion to the last pair's.
      var clientFeature = CreateClientFeature(comDef, data.First().Item2, data.Last().Item2);
      var _name = clientFeature.Name;
      clientFeature.Name = _name.Replace(FeatureName, ModelObjectFactory.NotchFeatureDispayText);

      return clientFeature;
    }

    internal ClientFeature Create(List<Tuple<ExtrudeFeature, CombineFeature>> data)
    {
      if (data == null || data.Count == 0)
        return null;

      var parameters = new List<(object, bool)>();
      foreach (var tuple in data)
      {
        tuple.Item2.Suppressed = false;

        var ch = tuple.Item2.HealthStatus;

        // A combine feature that lost its driver causes its extrusion to be suppressed.
        if (ch == HealthStatusEnum.kDriverLostHealth)
        {
          tuple.Item1.Suppressed = true;
        }

        // Each extrusion is listed with false and its combine with true, in pair order.
        parameters.Add((tuple.Item1, false));
        parameters.Add((tuple.Item2, true));
      }
      var comDef = data.First().Item1.Parent as PartComponentDefinition;
      var clientFeature = CreateClientFeature(comDef, parameters);
      var _name = clientFeature.Name;
      clientFeature.Name = _name.Replace(FeatureName, ModelObjectFactory.NotchFeatureDispayText);
      return clientFeature;
    }
  }
}
