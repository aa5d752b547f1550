/*
 * Deploys a site to an Azure blob container reached through an Azure identity instead of a key, so
 * only the account and container names are needed. Each entry point builds a client, checks that
 * the container exists and passes the client to the blob deployer service. Errors other than a
 * missing container are not caught here and reach the caller.
 */
using Azure.Identity;
using Azure.Storage.Blobs;
using StatiGen.AzureBlobDeployer.Services;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Models.Deployment;
using StatiGen.Core.Services;

namespace StatiGen.AzureBlobDeployer;

public class DeployerManagedIdentity : IDeployer
{
    private readonly IAzureBlobDeployerService _azureBlobDeployerService;
    private readonly IDeployLogService _deployLogService;
    public Guid Identifier => new Guid("3a0e0260-1d74-4144-a0fc-bd19afd9db2e");

    public string Name => "Azure Blob Storage (Managed Identity)";

    public List<string> OptionListMandatory => new List<string>
    {
        "accountName",
        "containerName"
    };

    public List<string> OptionListOptional => new List<string>
    {
        "pathPrefix",
        "ignorePathsForDelete"
    };

    public DeployerManagedIdentity(
        IAzureBlobDeployerService azureBlobDeployerService,
        IDeployLogService deployLogService)
    {
        _azureBlobDeployerService = azureBlobDeployerService;
        _deployLogService = deployLogService;
    }

    public bool DeployAll(Deploy deploy, Site site, List<ActionObject> actions)
    {
        // The host is built from accountName on the public blob endpoint. DefaultAzureCredential
        // picks its credential from the environment, such as a managed identity, when a token is
        // first needed.
        var client = new BlobContainerClient(
            new Uri($"https://{site.DeployerOptions["accountName"]}.blob.core.windows.net/{site.DeployerOptions["containerName"]}"),
            new DefaultAzureCredential()
        );
        if (!client.Exists())
        {
            _deployLogService.Error(deploy.Id, "The blob container could not be connected to");
            return false;
        }

        return _azureBlobDeployerService.DeployAll(client, deploy, site, actions);
    }

    /// <summary>
    /// Same steps as DeployAll, and the service handles both calls alike.
    /// </summary>
    public bool DeployChanges(Deploy deploy, Site site, List<ActionObject> actions)
    {
        var client = new BlobContainerClient(
            new Uri($"https://{site.DeployerOptions["accountName"]}.blob.core.windows.net/{site.DeployerOptions["containerName"]}"),
            new DefaultAzureCredential()
        );
        if (!client.Exists())
        {
            _deployLogService.Error(deploy.Id, "The blob container could not be connected to");
            return false;
        }

        return _azureBlobDeployerService.DeployChanges(client, deploy, site, actions);
    }
}
