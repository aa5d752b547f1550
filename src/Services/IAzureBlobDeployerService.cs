/*
 * The contract the two Azure deployers call with a ready container client; both methods take the
 * same arguments.
 */
using Azure.Storage.Blobs;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Models.Deployment;

namespace StatiGen.AzureBlobDeployer.Services;

public interface IAzureBlobDeployerService
{
    bool DeployAll(BlobContainerClient client, Deploy deploy, Site site, List<ActionObject> actions);
    bool DeployChanges(BlobContainerClient client, Deploy deploy, Site site, List<ActionObject> actions);
}
