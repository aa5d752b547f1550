/*
 * Deploys a site to an Azure blob container, signing in with an account name and shared key taken
 * from the site's deployer options. Both entry points build a container client, confirm the
 * container exists, then hand the client to the blob deployer service, which compares, deletes and
 * uploads. On any failure the error goes to the deploy log, the log is saved, and false is
 * returned.
 */
using Azure.Storage;
using Azure.Storage.Blobs;
using Microsoft.Extensions.Logging;
using StatiGen.AzureBlobDeployer.Services;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Models.Deployment;
using StatiGen.Core.Services;

namespace StatiGen.AzureBlobDeployer;

public class DeployerConnectionDetails : IDeployer
{
    private readonly IAzureBlobDeployerService _azureBlobDeployerService;
    private readonly IDeployLogService _deployLogService;
    private readonly ILogger<DeployerConnectionDetails> _logger;
    /// <summary>
    /// Fixed identifier; a new Guid is built on each read, but its value is always the same.
    /// </summary>
    public Guid Identifier => new Guid("036cd7f9-0ac3-470e-8760-1a72c7de2084");

    public string Name => "Azure Blob Storage (Connection Details)";

    /// <summary>
    /// These keys are read directly from the site's deployer options below; blobUri and
    /// containerName are joined with a slash, so blobUri is expected without a trailing one.
    /// </summary>
    public List<string> OptionListMandatory => new List<string>
    {
        "blobUri",
        "accountName",
        "accountKey",
        "containerName"
    };

    /// <summary>
    /// The blob deployer service checks for each of these keys before using it, so a site may leave
    /// them out.
    /// </summary>
    public List<string> OptionListOptional => new List<string>
    {
        "pathPrefix",
        "ignorePathsForDelete"
    };

    public DeployerConnectionDetails(
        IAzureBlobDeployerService azureBlobDeployerService,
        IDeployLogService deployLogService,
        ILogger<DeployerConnectionDetails> logger)
    {
        _azureBlobDeployerService = azureBlobDeployerService;
        _deployLogService = deployLogService;
        _logger = logger;
    }

    public bool DeployAll(Deploy deploy, Site site, List<ActionObject> actions)
    {
        try
        {
            var client = new BlobContainerClient(
                new Uri($"{site.DeployerOptions["blobUri"]}/{site.DeployerOptions["containerName"]}"),
                new StorageSharedKeyCredential(site.DeployerOptions["accountName"], site.DeployerOptions["accountKey"])
            );
            // Exists makes a service call, so bad credentials or a wrong URI show up here, either
            // as false or as an exception caught below.
            if (!client.Exists())
            {
                _deployLogService.Error(deploy.Id, "The blob container could not be connected to");
                _deployLogService.SaveLogs(deploy.Id);
                return false;
            }

            return _azureBlobDeployerService.DeployAll(client, deploy, site, actions);
        }
        catch (Exception ex)
        {
            // This catches failures from building the URI or credential, from the existence check
            // and from the whole deployment, since the service call also runs inside the try.
            _logger.LogError(ex, "Exception while connecting to the blob storage client.");
            _deployLogService.Error(deploy.Id, $"The following exception happened: {ex.Message}");
            _deployLogService.SaveLogs(deploy.Id);
        }

        return false;
    }

    /// <summary>
    /// Same steps as DeployAll; the service handles both calls alike.
    /// </summary>
    public bool DeployChanges(Deploy deploy, Site site, List<ActionObject> actions)
    {
        try
        {
            var client = new BlobContainerClient(
                new Uri($"{site.DeployerOptions["blobUri"]}/{site.DeployerOptions["containerName"]}"),
                new StorageSharedKeyCredential(site.DeployerOptions["accountName"], site.DeployerOptions["accountKey"])
            );
            if (!client.Exists())
            {
                _deployLogService.Error(deploy.Id, "The blob container could not be connected to");
                _deployLogService.SaveLogs(deploy.Id);
                return false;
            }

            return _azureBlobDeployerService.DeployChanges(client, deploy, site, actions);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while connecting to the blob storage client.");
            _deployLogService.Error(deploy.Id, $"The following exception happened: {ex.Message}");
            _deployLogService.SaveLogs(deploy.Id);
        }

        return false;
    }
}
