// Does the host's part and no more, so the plug-in can be started: Umbraco's composer scan wires the
// plug-in and the host stand-in, then one folder is deployed through the deployer named.
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using StatiGen.Core.Extensions;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Models.Deployment;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

var services = ExampleHost.BuildServices();
var deployers = services.GetRequiredService<DeployerCollection>();

if (args.Length == 0)
{
    foreach (var each in deployers)
    {
        Console.WriteLine($"{each.Name} ({each.Identifier})");
        Console.WriteLine($"  mandatory: {string.Join(", ", each.OptionListMandatory)}");
        Console.WriteLine($"  optional: {string.Join(", ", each.OptionListOptional)}");
    }

    return 0;
}

var deployer = deployers.FirstOrDefault(x => x.Name == args[0] || x.Identifier.ToString() == args[0]);
if (deployer == null || args.Length < 3 || (args[1] != "all" && args[1] != "changes") || !Directory.Exists(args[2]))
{
    Console.Error.WriteLine("usage: <deployer name or identifier> <all|changes> <existing folder> [key=value ...]");
    return 2;
}

var site = new Site { Id = 1, GroupId = 1 };
foreach (var option in args.Skip(3))
{
    var pair = option.Split('=', 2);
    site.DeployerOptions[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
}

services.GetRequiredService<InMemorySiteGroupRepository>().Save(new SiteGroup { Id = site.GroupId });

var folder = Path.GetFullPath(args[2]);
var actions = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
    .Select(file => new ActionObject
    {
        Action = "update",
        Source = file,
        Destination = Path.GetRelativePath(folder, file).Replace('\\', '/'),
        SiteIds = new List<int> { site.Id }
    })
    .ToList();

var deploy = new Deploy { Id = 1 };
var result = args[1] == "all"
    ? deployer.DeployAll(deploy, site, actions)
    : deployer.DeployChanges(deploy, site, actions);

var log = services.GetRequiredService<DeployLogService>();
log.SaveLogs(deploy.Id);
log.GetSavedLogs(deploy.Id).ForEach(Console.WriteLine);
Console.WriteLine(result ? "Deploy succeeded." : "Deploy failed.");
return result ? 0 : 1;

/// <summary>
/// Builds Umbraco's builder as the host does, so every composer is found by Umbraco's own scan.
/// </summary>
public static class ExampleHost
{
    public static IServiceProvider BuildServices()
    {
        var services = new ServiceCollection().AddLogging();
        var typeFinder = new TypeFinder(
            NullLogger<TypeFinder>.Instance,
            new DefaultUmbracoAssemblyProvider(Assembly.GetExecutingAssembly(), NullLoggerFactory.Instance, null),
            null,
            null);
        var typeLoader = new TypeLoader(typeFinder, NullLogger<TypeLoader>.Instance, null);
        var builder = new UmbracoBuilder(services, new ConfigurationBuilder().Build(), typeLoader);
        builder.AddComposers();
        builder.Build();
        return services.BuildServiceProvider();
    }
}
