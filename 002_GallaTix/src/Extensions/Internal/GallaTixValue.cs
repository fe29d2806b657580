/*
 * Attaches a value to a named parameter of a service override. GallaTixValue adds its stored name,
 * with the value, to its own override instance. GallaTixOverride instead completes the last
 * placeholder in a shared list.
 */
using System.Linq;
using GallaTix.Extensions.Internal;

namespace GallaTix.Extensions.Internal
{
	public class GallaTixValue<TValue, TImplemenation, TService> : GallaTixServiceOverride
	{
		private string _name;

		public GallaTixValue(string name)
		{
			_name = name;
		}

		/// <summary>
		/// One override per GallaTixValue, so each registration carries only its own parameters.
		/// </summary>
		internal GallaTixServiceOverride<TService, TImplemenation> instance = new GallaTixServiceOverride<TService, TImplemenation>();

		public GallaTixServiceOverride<TService, TImplemenation> Value(TValue value)
		{
			instance.AddParameter(_name, value);
			return instance;
		}
	}

	public class GallaTixOverride<TValue, TImplemenation, TService> : GallaTixServiceOverride
	{
		public GallaTixServiceOverride<TService, TImplemenation> Value(TValue value)
		{
			// Relies on the last entry being the placeholder added by WithParameter or Named. An
			// empty list makes Last() throw. Unlike AddParameter, the value is stored as an object
			// rather than a string.
			var name = Parameters.Last().Key;
			Parameters.Remove(Parameters.Last());
			Parameters.Add(new Castle.MicroKernel.Registration.Property(name, value));
			return new GallaTixServiceOverride<TService, TImplemenation>
			       {
			           Parameters = Parameters
			       };
		}
	}
}
