// Stand-in for the StatiGen.Core host package, which no registry serves: only what the plug-in and the example call.
using StatiGen.Core.Models.Data;

namespace StatiGen.Core.Repositories;

public interface ISiteGroupRepository
{
    /// <summary>
    /// Null when there is no such group.
    /// </summary>
    SiteGroup? GetById(int id);
}
