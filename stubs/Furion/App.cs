// Stand-in for Furion's App, Log and dependency injection (Furion is not served by the registry here):
// AddInject() serves the dynamic API controllers and registers each ITransient class under its own service interfaces.
using System.Reflection;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyModel;
using Microsoft.Extensions.Logging;

namespace Furion
{
    public static class App
    {
        /// <summary>The public types of the application's own assemblies (its projects, less these stand-ins).</summary>
        public static IEnumerable<Type> EffectiveTypes { get; } = DependencyContext.Default!.RuntimeLibraries
            .Where(library => library.Type == "project" && library.Name != typeof(App).Assembly.GetName().Name)
            .SelectMany(library => Assembly.Load(new AssemblyName(library.Name)).GetExportedTypes())
            .ToList();

        internal static IServiceProvider? RootServices { get; set; }

        public static T? GetService<T>() where T : class => RootServices?.GetService<T>();
    }

    public static class Log
    {
        public static void Error(string message, Exception? exception = null) =>
            App.GetService<ILoggerFactory>()?.CreateLogger(nameof(Furion)).LogError(exception, "{Message}", message);
    }

    public static class InjectExtensions
    {
        public static IMvcBuilder AddInject(this IMvcBuilder mvc)
        {
            mvc.ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new DynamicApiControllerFeatureProvider()));
            mvc.AddMvcOptions(options =>
            {
                options.Conventions.Add(new DynamicApiConvention());
                options.Filters.Add(new FriendlyExceptionFilter());
            });
            mvc.Services.AddTransient<IStartupFilter, RootServicesFilter>();
            foreach (var type in App.EffectiveTypes.Where(t => t is { IsClass: true, IsAbstract: false } && typeof(ITransient).IsAssignableFrom(t)))
            {
                foreach (var service in type.GetInterfaces().Where(i => i != typeof(ITransient) && typeof(ITransient).IsAssignableFrom(i)))
                {
                    mvc.Services.AddTransient(service, type);
                }
            }
            return mvc;
        }
    }

    internal sealed class RootServicesFilter(IServiceProvider services) : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
        {
            App.RootServices = services;
            return next;
        }
    }
}

namespace Furion.DependencyInjection
{
    /// <summary>A service registered with a transient lifetime under its own interfaces.</summary>
    public interface ITransient;
}
