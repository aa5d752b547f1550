using System.Security.Cryptography;
using Azure.Storage;
using Azure.Storage.Blobs;
using Microsoft.Extensions.DependencyInjection;
using StatiGen.Core.Extensions;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Models.Deployment;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using Xunit;

namespace StatiGen.AzureBlobDeployer.Tests;

/// <summary>
/// The shared-key deployer against the Azurite that tests/run.sh starts, each test in a container of its own.
/// </summary>
public class BlobSyncTests : IDisposable
{
    private static readonly string BlobUri = Environment.GetEnvironmentVariable("AZURITE_BLOB_URI")!;
    private static readonly string Account = Environment.GetEnvironmentVariable("AZURITE_ACCOUNT")!;
    private static readonly string Key = Environment.GetEnvironmentVariable("AZURITE_KEY")!;

    private readonly IServiceProvider _services = ExampleHost.BuildServices();
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly Site _site;
    private readonly BlobContainerClient _container;
    private int _deployId;

    public BlobSyncTests()
    {
        var containerName = "site-" + Guid.NewGuid().ToString("N");
        _site = new Site
        {
            Id = 1,
            GroupId = 1,
            DeployerOptions = new()
            {
                ["blobUri"] = BlobUri, ["accountName"] = Account, ["accountKey"] = Key, ["containerName"] = containerName
            }
        };
        _services.GetRequiredService<InMemorySiteGroupRepository>().Save(new SiteGroup { Id = 1 });
        _container = new BlobContainerClient(new Uri($"{BlobUri}/{containerName}"), new StorageSharedKeyCredential(Account, Key));
        _container.Create();
    }

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void DeployAll_CreatesBlobs_ThenSkipsUpdatesAndDeletes()
    {
        var page = Update("index.html", "<h1>Home</h1>");
        var style = Update("css/site.css", "body {}");
        Deploy(page, style);
        var properties = _container.GetBlobClient("css/site.css").GetProperties().Value;
        Assert.Equal("text/css", properties.ContentType);
        Assert.Equal(MD5.HashData(File.ReadAllBytes(style.Source)), properties.ContentHash);

        _container.UploadBlob("stray.txt", BinaryData.FromString("stray"));
        File.WriteAllText(style.Source, "body { color: red; }");
        var log = Deploy(page, style);

        Assert.Contains("Information: Skipping: index.html as the file does has had no changes.", log);
        Assert.Contains("Information: Updating: css/site.css as the file has changed.", log);
        Assert.Contains("Information: Delete: stray.txt as the file no longer exists locally.", log);
        Assert.Equal(new[] { "css/site.css", "index.html" }, Blobs());
        Assert.Equal("body { color: red; }", _container.GetBlobClient("css/site.css").DownloadContent().Value.Content.ToString());
    }

    [Fact]
    public void SecondDeploy_KeepsPrefixedBlobWithCapitals()
    {
        _site.DeployerOptions["pathPrefix"] = "/assets/";
        var page = Update("About.html", "<h1>About</h1>");
        Deploy(page);

        Assert.DoesNotContain(Deploy(page), x => x.Contains("Delete"));
        Assert.Equal(new[] { "assets/About.html" }, Blobs());
    }

    [Fact]
    public void RemoveAndUpdateOfOneDestination_UploadsItAgain()
    {
        var page = Update("index.html", "<h1>Home</h1>");
        Deploy(page);

        var log = Deploy(new ActionObject { Action = "remove", Destination = "index.html", SiteIds = page.SiteIds }, page);

        Assert.Contains("Information: Creating: index.html as the file does not exist.", log);
        Assert.Equal(new[] { "index.html" }, Blobs());
    }

    [Fact]
    public void IgnorePathsForDelete_KeepsBlobsUnderThem()
    {
        _site.DeployerOptions["ignorePathsForDelete"] = "media,fonts";
        _container.UploadBlob("media/logo.png", BinaryData.FromString("logo"));
        _container.UploadBlob("old.html", BinaryData.FromString("old"));

        Deploy(Update("index.html", "<h1>Home</h1>"));

        Assert.Equal(new[] { "index.html", "media/logo.png" }, Blobs());
    }

    [Fact]
    public void DeployChanges_UploadsOnlyActionsTaggedWithTheSite()
    {
        var other = Update("other.html", "<h1>Other site</h1>");
        other.SiteIds = new List<int> { 2 };

        Assert.True(Deployer.DeployChanges(new Deploy(), _site, new List<ActionObject> { Update("index.html", "<h1>Home</h1>"), other }));

        Assert.Equal(new[] { "index.html" }, Blobs());
    }

    [Fact]
    public void EmptyActionList_DeletesNothing()
    {
        _container.UploadBlob("index.html", BinaryData.FromString("<h1>Home</h1>"));

        Deploy();

        Assert.Equal(new[] { "index.html" }, Blobs());
    }

    [Fact]
    public void MissingContainer_FailsWithTheReasonSaved()
    {
        _site.DeployerOptions["containerName"] = "missing";

        Assert.Contains("Error: The blob container could not be connected to", Fail(Update("index.html", "<h1>Home</h1>")));
    }

    [Fact]
    public void MissingMandatoryOption_FailsWithTheExceptionSaved()
    {
        _site.DeployerOptions.Remove("accountKey");

        Assert.Contains("Error: The following exception happened: The given key 'accountKey' was not present in the dictionary.",
            Fail(Update("index.html", "<h1>Home</h1>")));
    }

    [Fact]
    public void UnknownSiteGroup_FailsWithoutTouchingBlobs()
    {
        _container.UploadBlob("old.html", BinaryData.FromString("old"));
        _site.GroupId = 99;

        Fail(Update("index.html", "<h1>Home</h1>"));

        Assert.Equal(new[] { "old.html" }, Blobs());
    }

    private IDeployer Deployer =>
        _services.GetRequiredService<DeployerCollection>().Single(x => x.Identifier == HostWiringTests.ConnectionDetails);

    private DeployLogService Logs => _services.GetRequiredService<DeployLogService>();

    private ActionObject Update(string destination, string content)
    {
        var source = Path.Combine(_folder, destination);
        Directory.CreateDirectory(Path.GetDirectoryName(source)!);
        File.WriteAllText(source, content);
        return new ActionObject { Action = "update", Source = source, Destination = destination, SiteIds = new List<int> { _site.Id } };
    }

    /// <summary>
    /// A deploy that succeeds, its logs then saved as the host saves them.
    /// </summary>
    private List<string> Deploy(params ActionObject[] actions)
    {
        var deploy = new Deploy { Id = ++_deployId };
        Assert.True(Deployer.DeployAll(deploy, _site, actions.ToList()));
        Logs.SaveLogs(deploy.Id);
        return Logs.GetSavedLogs(deploy.Id);
    }

    /// <summary>
    /// A deploy that fails, with only the logs that the deployer saved itself.
    /// </summary>
    private List<string> Fail(params ActionObject[] actions)
    {
        var deploy = new Deploy { Id = ++_deployId };
        Assert.False(Deployer.DeployAll(deploy, _site, actions.ToList()));
        return Logs.GetSavedLogs(deploy.Id);
    }

    private List<string> Blobs() => _container.GetBlobs().Select(x => x.Name).Order().ToList();
}
