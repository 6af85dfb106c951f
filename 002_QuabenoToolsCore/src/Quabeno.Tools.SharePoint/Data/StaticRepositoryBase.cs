using System;

using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Data
{
  /// <summary>Base class for a repository with built-in item property-to-field conversion.</summary>
  /// <typeparam name="T">Entity type.</typeparam>
  /// <remarks>Instance methods are thread-safe, but it is recommended for a dedicated repository class instance to be created for each thread.</remarks>
  internal abstract class StaticRepositoryBase<T> : RepositoryBase<T>
    where T : EntityBase, new()
  {
    #region Constructors

    /// <summary>Constructor for a repository with built-in item property-to-field mapping.</summary>
    /// <param name="web">Site from which to get the list.</param>
    /// <param name="listUrl">URL of the list containing items of the defined entity type.</param>
    /// <exception cref="ArgumentNullException">One or more arguments are null.</exception>
    /// <exception cref="ArgumentException">No list at specified URL.</exception>
    protected StaticRepositoryBase(SPWeb web, string listUrl)
      : base(web, listUrl)
    {
    }

    /// <summary>Constructor for a repository with built-in item property-to-field mapping.</summary>
    /// <param name="web">Site from which to get the list.</param>
    /// <param name="listUrl">URL of the list containing items of the defined entity type.</param>
    /// <param name="contentTypeId">ID of the content type that is, including all child content types, for AM-related items.</param>
    /// <exception cref="ArgumentNullException"><paramref name="web"/>, <paramref name="listUrl"/>, or <paramref name="contentTypeId"/>is null.</exception>
    /// <exception cref="ArgumentException">No list at specified URL.</exception>
    protected StaticRepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId)
      : base(web, listUrl, contentTypeId, false)
    {
    }

    /// <summary>Constructor for a repository with built-in item property-to-field mapping.</summary>
    /// <param name="web">Site from which to get the list.</param>
    /// <param name="listUrl">URL of the list containing items of the defined entity type.</param>
    /// <param name="contentTypeId">ID of the content type that is, possibly with child content types, for AM-related items.</param>
    /// <param name="includeChildContentTypes">Whether to include child content types of specified parent.</param>
    /// <exception cref="ArgumentNullException"><paramref name="web"/>, <paramref name="listUrl"/>, or <paramref name="contentTypeId"/> is null.</exception>
    /// <exception cref="ArgumentException">No list at specified URL.</exception>
    protected StaticRepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId, bool includeChildContentTypes)
      : base(web, listUrl, contentTypeId, includeChildContentTypes)
    {
    }

    #endregion
  }
}
