using System;
using System.Linq;
using System.Reflection;
using Autofac;

namespace GalroVex.Core
{
    public static class ContainerExtensions
    {
        public static ContainerBuilder RegisterPages(this ContainerBuilder builder)
        {
			var asm = Assembly.Load (new AssemblyName ("GalroVex"));
			// Every non-abstract class in the GalroVex assembly whose name ends in "Page" is
			// registered, with a new instance per resolve. A later registration such as MainPage's
			// single instance overrides this.
			builder.RegisterAssemblyTypes (asm).Where (x => x.GetTypeInfo ().IsClass && !x.GetTypeInfo ().IsAbstract && x.Name.EndsWith ("Page")).InstancePerDependency ();
            return builder;
        }

        public static ContainerBuilder RegisterViewModels(this ContainerBuilder builder, params Autofac.Core.Parameter[] parameters)
        {
            var asm = Assembly.Load (new AssemblyName ("GalroVex"));
            // Same convention for names ending in "ViewModel", which is how
            // NotificationViewModel.Factory is supplied by Autofac.
            builder.RegisterAssemblyTypes (asm).Where (x => x.GetTypeInfo ().IsClass && !x.GetTypeInfo ().IsAbstract && x.Name.EndsWith ("ViewModel")).InstancePerDependency ().WithParameters (parameters);
            return builder;
        }
    }
}
