/*
 * Fluent builders that describe a replacement implementation for a GallaTix service, together with
 * named parameter values, and turn that description into a Castle Windsor registration. For<T>()
 * starts with service and implementation both set to T. ImplementedBy<TImpl>() moves on to a
 * GallaTixServiceOverride<TService, TImpl>. WithParameter or Named then records a member name with
 * a null value and hands the same Parameters list to a GallaTixOverride, whose Value fills that
 * value in. ToWindsorComponent converts each parameter into a config-value dependency, picks a
 * lifestyle and adds forwarding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Castle.MicroKernel.Registration;
using System.Linq;
using GallaTix.Common;

namespace GallaTix.Extensions.Internal
{
	public class GallaTixServiceOverride<TService> where TService : class, IGallaTixOverridable
	{
		internal List<Property> _parameters;

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal Type Implementation { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal Type Service { get; set; }

		internal List<Property> Parameters 
		{ 
			// Created lazily, so an instance built with Parameters = null, as For does, still
			// returns an empty list on first read.
			get { _parameters = _parameters ?? new List<Property>(); return _parameters; }
			set { _parameters = value; }
		}

		internal ComponentRegistration<object> ToWindsorComponent(bool isSingleton = false)
		{
			var dependencies = new List<Dependency>();
			// Calls ToString on both Key and Value, so every parameter needs a non-null value by
			// this point.
			Parameters.ForEach(x => dependencies.Add(Dependency.OnConfigValue(x.Key.ToString(), x.Value.ToString())));
			
			var component =
					Castle.MicroKernel.Registration.Component.For(Service).ImplementedBy(Implementation).DependsOn(dependencies.ToArray());

			// Non-singletons live per web request, and as transients outside one. The web service
			// client is always transient: DefaultSearchContextProvider calls its two clients from
			// two threads at once, and one shared client fails there.
			if(isSingleton)
			{
				component.LifestyleSingleton();
			}
			else if(Service == typeof(IGallaTixWebService))
			{
				component.LifestyleTransient();
			}
			else
			{
				component.LifeStyle.HybridPerWebRequestTransient();	
			}
			RegisterLoggingInterceptor(component);
			
			// Also exposed as IGallaTixInitialized so such implementations can be resolved
			// together.
			if(typeof(IGallaTixInitialized).IsAssignableFrom(Implementation))
			{
				component.Forward<IGallaTixInitialized>();
			}
			
			return component;
		}

		private void RegisterLoggingInterceptor(ComponentRegistration<object> component)
		{
			
		}

		/// <summary>
		/// Returns a fresh override, so parameters already added to this instance are not carried
		/// over.
		/// </summary>
		public GallaTixServiceOverride<TService, TImplementation> ImplementedBy<TImplementation>() where TImplementation : class, TService
		{
			var implementation = new GallaTixServiceOverride<TService, TImplementation>();
			return implementation;
		}

		public static GallaTixServiceOverride<T0> For<T0>() where T0 : class, IGallaTixOverridable
		{
			var service = typeof(T0);
			// Implementation starts equal to the service type, which registers the service as its
			// own implementation unless it is replaced.
			return new GallaTixServiceOverride<T0> { Service = service, Implementation = service, Parameters = null };
		}

		/// <summary>
		/// These three overrides only hide the inherited members from IntelliSense. Their behaviour
		/// is the base behaviour.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string ToString()
		{
			return base.ToString();
		}
		
	}
	
	public class GallaTixServiceOverride : GallaTixServiceOverride<IGallaTixOverridable>,
						IGallaTixOverridable
	{
		public GallaTixServiceOverride()
		{
			
		}
		
		/// <summary>
		/// Each Parameter becomes a Property with the same key and value. A null list makes
		/// ConvertAll throw.
		/// </summary>
		public GallaTixServiceOverride(Type service, Type implementation, List<Parameter> parameters)
		{
			Service = service;
			Implementation = implementation;
			Parameters = parameters.ConvertAll(x => Dependency.OnConfigValue(x.Key, x.Value))
				.ConvertAll(y => new Property(y.Key,  y.Value));
		}

		internal void AddParameter(string name, object value)
		{
			// Stores the value as a string, so a null value throws here.
			Parameters.Add(Property.ForKey(name).Eq(value.ToString()));
		}

		/// <summary>
		/// Joins the short type names, for example "IClickRegistrator:ClickRegistration".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}:{1}",Service.Name, Implementation.Name);
		}
	}

	public class GallaTixServiceOverride<TService, TImplementation> : GallaTixServiceOverride 
	{
		public GallaTixServiceOverride()
		{
			Implementation = typeof(TImplementation);
			Service = typeof(TService);
		}

		/// <summary>
		/// The lambda body must be a plain member access such as x =&gt; x.Timeout. Any other body
		/// fails the MemberExpression cast. The member name is added with a null value, and the
		/// returned GallaTixOverride shares this same list so that its Value call can fill the
		/// value in.
		/// </summary>
		public GallaTixOverride<TS, TImplementation, TService> WithParameter<TS>(Expression<Func<TImplementation, TS>> func)
		{
			var expression = (MemberExpression) func.Body;
			var memberName = expression.Member.Name;
			Parameters.Add(new Property(memberName, null));
			return new GallaTixOverride<TS, TImplementation, TService>
					{
						Parameters = Parameters
					};
		}

		/// <summary>
		/// Does exactly what WithParameter does.
		/// </summary>
		public GallaTixOverride<TS, TImplementation, TService> Named<TS>(Expression<Func<TImplementation, TS>> func)
		{
			var expression = (MemberExpression) func.Body;
			var memberName = expression.Member.Name;
			Parameters.Add(new Property(memberName, null));

		    return new GallaTixOverride<TS, TImplementation, TService>
		           {
		               Parameters = Parameters
		           };
		}
	}
}
