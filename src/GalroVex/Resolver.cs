/*
 * Resolves any type T from the shared IoC container through a static call.
 */
using Autofac;
using GalroVex.Core;

namespace GalroVex
{
	public static class Resolver<T>
	{
		public static T Resolve()
		{
			return (T)GalroVex.Core.IoC.Container.Resolve (typeof(T));
		}
	}
}
