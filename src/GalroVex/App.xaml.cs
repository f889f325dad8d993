using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using GalroVex.Cloud;
using GalroVex.CloudServices;
using GalroVex.Core;
using SQLite.Net;
using SQLite.Net.Async;
using Xamarin.Forms;


namespace GalroVex
{
	public class App : Application
	{

		public App(Func<SQLiteConnectionWithLock> connectionFactory, Action<ContainerBuilder> buildPlatformSpecificDependencies, double screenWidth, double screenHeight, double pixelDensity)
		{			
			// The screen size is set before the container is built and the page resolved, so
			// anything resolved during startup can read it.
			Settings.ScreenSize = new Size (screenWidth, screenHeight);
			IoC.Start (BuildUIResources, buildPlatformSpecificDependencies);

			// Every JsonConvert call made without explicit settings uses this camel-case resolver.
			JsonConvert.DefaultSettings = () => new JsonSerializerSettings
			{
				ContractResolver = new DeterministicCamelCaseContractResolver ()
			};
				
			var page = IoC.Container.Resolve<MainPage>();
			// Not awaited; the page is shown while its initialisation continues.
			page.InitAsync (connectionFactory);
			MainPage = page;
		}

		protected override void OnStart()
		{
			base.OnStart();
			AuthorizationHttpClientHandler.Authorization = Settings.Authorization;
			Queue queue = IoC.Resolve<Queue> ();
			// Persist is reassigned on every start and resume so queue state keeps being written
			// to Settings.
			queue.Persist = x => Settings.Queue = x;
			queue.Start ();
		}

		protected override void OnSleep()
		{
			base.OnSleep();
			Queue queue = IoC.Resolve<Queue> ();
			queue.Stop ();
		}

		protected override void OnResume()
		{
			base.OnResume();

			Queue queue = IoC.Resolve<Queue> ();
			queue.Persist = x => Settings.Queue = x;
			queue.Start ();

			// Without a recorded successful sync, resuming never triggers one. Otherwise it runs
			// only when 30 or more minutes have passed.
			if(Settings.SuccessfulSync.HasValue)
			{
				var diff = DateTime.UtcNow - Settings.SuccessfulSync.Value;
				if(diff.TotalMinutes >= 30)
				{
					// Runs in the background and is not awaited, so resume is not blocked and
					// failures go unobserved. Permissions sync only after jobs succeed.
					Task.Run(async ()=>
						{
							await SyncService.SyncIncompleteJobs(Settings.CurrentCompany, Settings.UserID, false);
							await SyncService.SyncUserPermissions(Settings.UserID);
						});
				}
			}
		}

		/// <summary>
		/// Builds a page from the container around the view model given, whether the page takes
		/// the view model itself or a factory of it.
		/// </summary>
		public static T BuildPage<T>(object viewModel) where T : Page
		{
			return IoC.Container.Resolve<T>(new Autofac.Core.ResolvedParameter(
				(p, c) => p.ParameterType.IsInstanceOfType(viewModel) || p.ParameterType.GetMethod("Invoke")?.ReturnType == viewModel.GetType(),
				(p, c) => p.ParameterType.IsInstanceOfType(viewModel) ? viewModel : Expression.Lambda(p.ParameterType, Expression.Constant(viewModel),
					p.ParameterType.GetMethod("Invoke").GetParameters().Select(x => Expression.Parameter(x.ParameterType))).Compile()));
		}

		static void BuildUIResources(ContainerBuilder builder)
		{
			// The container refuses a null from a registration, so while the main page's Detail is
			// not a NavigationPage a view model is handed a null INavigation here instead.
			builder.RegisterViewModels (new Autofac.Core.ResolvedParameter (
				(p, c) => p.ParameterType == typeof(INavigation) && !(c.Resolve<MainPage>().Detail is NavigationPage),
				(p, c) => null));
			builder.RegisterPages ();

			// The main page's Detail, resolved only while it is a NavigationPage.
			builder.Register (x => {
					var mainPage = x.Resolve<MainPage>();

					return (mainPage.Detail is NavigationPage) ? (NavigationPage)mainPage.Detail : null;
				}).As<NavigationPage>();
			
			// Registers INavigation from the current detail page, so view models get null when
			// none exists.
			builder.Register (x => {
				var page = x.ResolveOptional<NavigationPage>();
				return (page != null) ? page.Navigation : null;
			});
			// MainPage is a single instance, so the NavigationPage and INavigation registrations
			// all refer to the page shown.
			builder.RegisterType <MainPage>().AsSelf().SingleInstance ();
		}
	}
}
