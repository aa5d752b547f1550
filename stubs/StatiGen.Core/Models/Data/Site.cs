// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
namespace StatiGen.Core.Models.Data;

public class Site
{
    public int Id { get; set; }
    public int GroupId { get; set; }
    public Dictionary<string, string> DeployerOptions { get; set; } = new();
}
