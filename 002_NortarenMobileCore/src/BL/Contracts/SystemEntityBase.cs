using QuaroLin.Nortaren.DataManifest;

namespace Nortaren.Mobile.Core.BL.Contracts
{
    /// <summary>
    /// Row of one of the application's own system tables (settings, votes, notes, links...).
    /// </summary>
    public class SystemEntityBase : BusinessEntityBase
    {
        public SystemEntityBase(EntityManifest manifest) : base(manifest)
        {
        }
    }
}
