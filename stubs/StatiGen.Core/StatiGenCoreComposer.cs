// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
using Microsoft.Extensions.DependencyInjection;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using StatiGen.Core.Store;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

namespace StatiGen.Core;

/// <summary>
/// Registers the host's services that deployers are handed.
/// </summary>
public class StatiGenCoreComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        builder.Services.AddSingleton<IStore, DiskStore>();
        builder.Services.AddSingleton<DeployLogService>();
        builder.Services.AddSingleton<IDeployLogService>(x => x.GetRequiredService<DeployLogService>());
        builder.Services.AddSingleton<InMemorySiteGroupRepository>();
        builder.Services.AddSingleton<ISiteGroupRepository>(x => x.GetRequiredService<InMemorySiteGroupRepository>());
    }
}
