using Microsoft.Extensions.DependencyInjection;
using StatiGen.Core.Extensions;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Models.Deployment;
using Xunit;

namespace StatiGen.AzureBlobDeployer.Tests;

/// <summary>
/// The plug-in as the example host wires it through Umbraco's composer scan.
/// </summary>
public class HostWiringTests
{
    public static readonly Guid ConnectionDetails = new("036cd7f9-0ac3-470e-8760-1a72c7de2084");
    public static readonly Guid ManagedIdentity = new("3a0e0260-1d74-4144-a0fc-bd19afd9db2e");

    private readonly DeployerCollection _deployers = ExampleHost.BuildServices().GetRequiredService<DeployerCollection>();

    [Fact]
    public void ComposerFoundByTheScan_RegistersBothDeployers()
    {
        Assert.Equal(new[] { "blobUri", "accountName", "accountKey", "containerName" },
            _deployers.Single(x => x.Identifier == ConnectionDetails).OptionListMandatory);
        Assert.Equal(new[] { "accountName", "containerName" },
            _deployers.Single(x => x.Identifier == ManagedIdentity).OptionListMandatory);
    }

    [Fact]
    public void ManagedIdentity_WithoutAccountName_ThrowsToTheCaller()
    {
        // The option is read before any credential is made, so nothing reaches out to Azure.
        var site = new Site { Id = 1, GroupId = 1, DeployerOptions = new() { ["containerName"] = "site" } };

        Assert.Throws<KeyNotFoundException>(() =>
            _deployers.Single(x => x.Identifier == ManagedIdentity).DeployAll(new Deploy(), site, new List<ActionObject>()));
    }
}
