using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model
{
	/// <summary>
	/// A named dimension of a <see cref="ParametricProfile"/>; the profile changes the value through SetValue.
	/// </summary>
	public class ParametricProfileParameter {
		internal ParametricProfileParameter(string name, Millimeter value) {
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public Millimeter Value { get; internal set; }
	}
}
