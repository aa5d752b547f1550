// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
namespace StatiGen.Core.Models.Deployment;

public class Deploy
{
    public int Id { get; set; }
}
