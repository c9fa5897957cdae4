// Stand-in for Furion's dynamic API controllers (Furion is not served by the registry here):
// classes that implement IDynamicApiController become MVC controllers, routed as
// api/{Module}/{class name less "Service"}/{ApiDescriptionSettings.Name, else the method name less its verb and "Async"}.
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;

namespace Furion.DynamicApiController;

/// <summary>Marks a class whose public methods are served as HTTP actions.</summary>
public interface IDynamicApiController;

/// <summary>The group and module of a dynamic API class, or the name of one of its actions.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class ApiDescriptionSettingsAttribute(params string[] groups) : Attribute
{
    public string[] Groups { get; } = groups;
    public string? Module { get; set; }
    public string? Name { get; set; }
    public int Order { get; set; }
}

internal sealed class DynamicApiControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController(TypeInfo type) =>
        type is { IsPublic: true, IsClass: true, IsAbstract: false, ContainsGenericParameters: false }
        && typeof(IDynamicApiController).IsAssignableFrom(type);
}

internal sealed partial class DynamicApiConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        foreach (var controller in application.Controllers.Where(c => typeof(IDynamicApiController).IsAssignableFrom(c.ControllerType)))
        {
            var module = controller.ControllerType.GetCustomAttribute<ApiDescriptionSettingsAttribute>()?.Module;
            var name = Kebab(Regex.Replace(controller.ControllerType.Name, "Service$", ""));
            foreach (var action in controller.Actions)
            {
                var method = action.ActionMethod;
                var actionName = method.GetCustomAttribute<ApiDescriptionSettingsAttribute>()?.Name
                                 ?? Regex.Replace(method.Name, "^(Get|Post|Add|Create|Update|Delete|Remove)|Async$", "");
                var verbs = action.Attributes.OfType<IActionHttpMethodProvider>().SelectMany(a => a.HttpMethods).ToList();
                var inferred = verbs.Count == 0;
                // Only GET, for names starting with Get, or POST is inferred here, so methods
                // named Update…, Delete… or Remove… answer POST; Furion infers PUT for Update and
                // DELETE for Delete and Remove.
                if (inferred) verbs.Add(method.Name.StartsWith("Get") ? "GET" : "POST");
                foreach (var selector in action.Selectors)
                {
                    selector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute($"api/{module}/{name}/{Kebab(actionName)}".ToLowerInvariant()));
                    if (inferred) selector.ActionConstraints.Add(new HttpMethodActionConstraint(verbs));
                }
                foreach (var parameter in action.Parameters.Where(p => p.BindingInfo?.BindingSource is null && verbs.Contains("POST")
                                                                      && p.ParameterType.IsClass && p.ParameterType != typeof(string)))
                {
                    parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Body };
                }
            }
        }
    }

    private static string Kebab(string name) => LowerUpper().Replace(name, "$1-$2").ToLowerInvariant();

    [GeneratedRegex("([a-z0-9])([A-Z])")]
    private static partial Regex LowerUpper();
}
