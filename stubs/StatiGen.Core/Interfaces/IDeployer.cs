// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
using StatiGen.Core.Models.Data;
using StatiGen.Core.Models.Deployment;

namespace StatiGen.Core.Interfaces;

/// <summary>
/// A deployer that the host hands each deploy of a site to.
/// </summary>
public interface IDeployer
{
    Guid Identifier { get; }
    string Name { get; }
    List<string> OptionListMandatory { get; }
    List<string> OptionListOptional { get; }
    bool DeployAll(Deploy deploy, Site site, List<ActionObject> actions);
    bool DeployChanges(Deploy deploy, Site site, List<ActionObject> actions);
}
