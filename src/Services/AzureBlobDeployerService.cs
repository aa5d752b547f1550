/*
 * Brings a blob container in line with a site's deployment actions. Blobs named by remove actions,
 * or not named by any update action, are deleted. Each update action's file is then uploaded
 * unless the blob already holds identical content. Both public methods run the same routine, so a
 * full deploy and a change deploy behave alike. File bytes and content types come from the store,
 * and progress lines go to the deploy log, which is saved in batches. The blob listing taken at
 * the start is kept in step with deletions, so the upload pass sees the current state.
 */
using System.Security.Cryptography;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using StatiGen.Core;
using StatiGen.Core.Extensions;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Models.Deployment;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using StatiGen.Core.Store;

namespace StatiGen.AzureBlobDeployer.Services;

public class AzureBlobDeployerService : IAzureBlobDeployerService
{
    private readonly IStore _store;
    private readonly IDeployLogService _deployLogService;
    private readonly ISiteGroupRepository _siteGroupRepository;

    public AzureBlobDeployerService(IStore store, IDeployLogService deployLogService, ISiteGroupRepository siteGroupRepository)
    {
        _store = store;
        _deployLogService = deployLogService;
        _siteGroupRepository = siteGroupRepository;
    }

    public bool DeployAll(BlobContainerClient client, Deploy deploy, Site site, List<ActionObject> actions)
    {
        return Deploy(client, deploy, site, actions);
    }

    public bool DeployChanges(BlobContainerClient client, Deploy deploy, Site site, List<ActionObject> actions)
    {
        return Deploy(client, deploy, site, actions);
    }

    private bool Deploy(BlobContainerClient client, Deploy deploy, Site site, List<ActionObject> actions)
    {
        //Make sure the site group can be retrieved
        var siteGroup = _siteGroupRepository.GetById(site.GroupId);
        // A missing site group ends the deploy as failed without writing a log entry.
        if (siteGroup == null)
        {
            return false;
        }

        //Get all the remote blobs
        var remoteBlobs = Task.Run(async () => await client.GetBlobsAsync().ToListAsync()).Result;

        if (!actions.Any())
        {
            _deployLogService.Information(deploy.Id,
                "Skipping as there are no files to upload.");
            return true;
        }


        // Splitting an empty string yields one empty entry, so this list is never empty; empty
        // entries are skipped in the filter below.
        var ignorePaths =
            (site.DeployerOptions.ContainsKey("ignorePathsForDelete")
                ? site.DeployerOptions["ignorePathsForDelete"]
                : string.Empty).Split(",").ToList();

        var removeActions = actions.Where(x => x.Action == "remove").ToList();
        var updateActions = actions.Where(x => x.Action == "update").ToList();

        // A non-empty pathPrefix is trimmed of one leading and one trailing slash and then given a
        // single trailing slash, so '/blog/' becomes 'blog/'; otherwise blob names are the bare
        // destinations.
        var prefix = site.DeployerOptions.ContainsKey("pathPrefix") && site.DeployerOptions["pathPrefix"] != string.Empty
            ? RemoveSlashes(site.DeployerOptions["pathPrefix"]) + "/"
            : string.Empty;

        // Blob names are compared as the upload step below writes them: prefixed, case kept.
        var destinationsToRemove = removeActions.Select(x => prefix + x.Destination).ToList();
        var destinationsToUpdate = updateActions.Select(x => prefix + x.Destination).ToList();

        var removeBlobs = new List<BlobItem>();

        //Compare all the blobs and check if they are needed, remove them if not
        foreach (var blobItem in remoteBlobs)
        {
            // A blob is deleted when a remove action names it or when no update action names it,
            // so anything the update set does not cover is pruned.
            var removeBlob = destinationsToRemove.Contains(blobItem.Name);
            if (!destinationsToUpdate.Contains(blobItem.Name))
            {
                removeBlob = true;
            }

            if (removeBlob)
            {
                removeBlobs.Add(blobItem);
            }
        }

        //Check if we should ignore this action
        if (ignorePaths.Any())
        {
            foreach (var ignorePath in ignorePaths)
            {
                if (ignorePath != string.Empty)
                {
                    // Entries match by prefix against the full blob name, pathPrefix included:
                    // with prefix 'blog/', an entry 'blog/media' keeps 'blog/media/a.jpg'.
                    removeBlobs = removeBlobs.Where(x => !x.Name.StartsWith(ignorePath)).ToList();
                }
            }
        }

        if (removeBlobs.Any())
        {
            foreach (var remove in removeBlobs)
            {
                _deployLogService.Information(deploy.Id,
                    "Delete: " + remove.Name + " as the file no longer exists locally.");
                client.DeleteBlobIfExists(remove.Name);
                // Dropping deleted blobs from the listing makes a later update to the same name
                // count as new, so that file is uploaded rather than compared.
                remoteBlobs.Remove(remove);
            }
        }

        var index = 0;
        // Uploads are limited to update actions whose SiteIds include this site.
        foreach (var updateAction in actions.Where(x => x.Action == "update" && x.SiteIds.Contains(site.Id)))
        {
            index++;

            var sourcePath = updateAction.Source;
            var bytes = _store.FileGetBytes(sourcePath);
            if (bytes == null)
            {
                _deployLogService.Error(deploy.Id,
                    "Error: " + updateAction.Source + " the bytes of the file came back as null..");
                continue;
            }

            var blobName = prefix + updateAction.Destination;

            var blobMd5 = Md5BytesFromBytes(bytes);

            var blobUpload = true;
            var blobRemove = false;

            // This lookup is case-sensitive and uses the prefixed name, like the deletion check
            // above.
            var existingBlob = remoteBlobs.FirstOrDefault(x => x.Name == blobName);
            if (existingBlob != null)
            {
                blobRemove = true;

                // The listing carries each blob's stored MD5 in ContentHash; the upload below sets
                // that header, so unchanged files match on the next deploy.
                if (existingBlob.Properties.ContentHash.SequenceEqual(blobMd5))
                {
                    //No need to upload, no need to remove
                    blobUpload = false;
                }
            }

            if (blobUpload)
            {
                if (blobRemove)
                {
                    _deployLogService.Information(deploy.Id,
                        "Updating: " + blobName + " as the file has changed.");
                }
                else
                {
                    _deployLogService.Information(deploy.Id,
                        "Creating: " + blobName + " as the file does not exist.");
                }

                // UploadBlob does not overwrite an existing blob by default, so any existing blob
                // is deleted first.
                client.DeleteBlobIfExists(blobName);
                client.UploadBlob(blobName, new BinaryData(bytes));

                //Set the http headers
                client.GetBlobClient(blobName)
                    .SetHttpHeaders(new BlobHttpHeaders
                    {
                        ContentType = _store.FileGetContentType(sourcePath),
                        ContentHash = Md5BytesFromBytes(bytes)
                    });
            }
            else
            {
                _deployLogService.Information(deploy.Id,
                   "Skipping: " + blobName + " as the file does has had no changes.");
            }

            // Logs are saved every sixth action: index reaches 6, the log is saved, and index
            // resets to 0.
            if (index > 5)
            {
                _deployLogService.SaveLogs(deploy.Id);
                index = 0;
            }
        }

        return true;
    }

    private string RemoveSlashes(string text)
    {
        // Only one slash or backslash is removed from each end, so '//a' becomes '/a'.
        if(text.StartsWith("/")||text.StartsWith("\\"))
        {
            text=text.Substring(1);
        }

        if(text.EndsWith("/")||text.EndsWith("\\"))
        {
            text=text.Substring(0, text.Length - 1);
        }

        return text;
    }

    private byte[] Md5BytesFromBytes(byte[] bytes)
    {
        using (var md5 = MD5.Create())
        {
            return md5.ComputeHash(bytes);
        }
    }
}
