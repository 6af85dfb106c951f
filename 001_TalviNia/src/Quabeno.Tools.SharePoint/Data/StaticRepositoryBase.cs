/*
 * Repository base that only forwards its constructors to RepositoryBase, leaving UpdateItem and
 * both UpdateEntity methods to subclasses. It never assigns QueryViewFields, so its GetEntities
 * queries set no view fields.
 */
using Microsoft.SharePoint;

using System.Linq.Expressions;
using Microsoft.SharePoint.Utilities;

using Quabeno.Tools.SharePoint.Extensions;

namespace Quabeno.Tools.SharePoint.Data
{
    abstract class StaticRepositoryBase<T> : RepositoryBase<T> where T : EntityBase, new()
    {
        #region Constructors

        protected StaticRepositoryBase(SPWeb web, string listUrl)
            : base(web, listUrl)
        {

        }

        protected StaticRepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId)
            : base(web, listUrl, contentTypeId, false)
        {

        }

        protected StaticRepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId, bool includeChildContentTypes)
            : base(web, listUrl, contentTypeId, includeChildContentTypes)
        {
        }

        #endregion
    }
}
