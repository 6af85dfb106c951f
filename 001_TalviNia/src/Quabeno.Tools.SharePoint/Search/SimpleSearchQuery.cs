namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// Straight-forward query implementation of <see cref="SearchQuery{T}" /> of type <see cref="SearchResult" />.
    /// </summary>
    internal class SimpleSearchQuery : SearchQuery<SearchResult>
    {
        public SimpleSearchQuery(Microsoft.SharePoint.SPSite contextSite)
            : base(contextSite)
        {
        }
    }
}
