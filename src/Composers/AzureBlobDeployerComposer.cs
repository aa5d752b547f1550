/*
 * Registers the shared blob upload service as a singleton and adds both Azure blob deployers,
 * key-based and managed-identity, to the StatiGen deployer collection.
 */
using Microsoft.Extensions.DependencyInjection;
using StatiGen.AzureBlobDeployer.Services;
using StatiGen.Core.Extensions;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

namespace StatiGen.AzureBlobDeployer.Composers;

public class AzureBlobDeployerComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        builder.Services.AddSingleton<IAzureBlobDeployerService, AzureBlobDeployerService>();

        builder.StatiGenDeployers().Append<DeployerConnectionDetails>();
        builder.StatiGenDeployers().Append<DeployerManagedIdentity>();
    }
}
