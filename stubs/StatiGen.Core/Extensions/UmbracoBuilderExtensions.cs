// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
using StatiGen.Core.Interfaces;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

namespace StatiGen.Core.Extensions;

public static class UmbracoBuilderExtensions
{
    /// <summary>
    /// The host's deployer collection, which deployer plug-ins append to.
    /// </summary>
    public static DeployerCollectionBuilder StatiGenDeployers(this IUmbracoBuilder builder) =>
        builder.WithCollectionBuilder<DeployerCollectionBuilder>();
}

public class DeployerCollectionBuilder : OrderedCollectionBuilderBase<DeployerCollectionBuilder, DeployerCollection, IDeployer>
{
    protected override DeployerCollectionBuilder This => this;
}

public class DeployerCollection : BuilderCollectionBase<IDeployer>
{
    public DeployerCollection(Func<IEnumerable<IDeployer>> items)
        : base(items)
    {
    }
}
