// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
namespace StatiGen.Core.Models.Deployment;

/// <summary>
/// One file of the generated site: "update" uploads Source to Destination, "remove" drops Destination.
/// </summary>
public class ActionObject
{
    public string Action { get; set; } = "update";
    public string Source { get; set; } = string.Empty;
    public string Destination { get; set; } = string.Empty;
    public List<int> SiteIds { get; set; } = new();
}
