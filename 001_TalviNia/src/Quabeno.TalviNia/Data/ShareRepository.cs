/*
 * Reads and writes share items on a list or web. On reads and updates it swaps the host of each
 * share link for an external host taken from the web's property bag, when one is set. Queries run
 * with UTC dates and a 5000-row cap, and Update writes the time limit as local time.
 */
using System;
using System.Linq;
using Quabeno.TalviNia.Services;
using Quabeno.Tools.SharePoint.Data;
using Quabeno.Tools.SharePoint.Services;
using Microsoft.SharePoint;

namespace Quabeno.TalviNia.Data
{
    public class ShareRepository : ReflectionRepositoryBase<ShareEntity>
    {
        /// <summary>
        /// Holds the scheme, host and port of the external URL; when it is empty, share links are
        /// left as stored.
        /// </summary>
        private string externalHostUrl = string.Empty;
        public ShareRepository(SPList list)
            : base(list)
        {
            this.UseExternalUrlConfiguration(list.ParentWeb);
        }
        public ShareRepository(SPWeb web)
            : base(web, "TalviNiaShares")
        {
            this.UseExternalUrlConfiguration(web);
        }
        /// <summary>
        /// Keeps only the authority of the lsfp_externalurl property. A blank value leaves the
        /// field unchanged, and an unparsable one clears it and is logged.
        /// </summary>
        public void UseExternalUrlConfiguration(SPWeb web)
        {
            try
            {
                string setExternalurl = web.AllProperties["lsfp_externalurl"] as string;

                if (!string.IsNullOrWhiteSpace(setExternalurl))
                {
                    Uri externalUrl = new Uri(setExternalurl);
                    this.externalHostUrl = externalUrl.GetLeftPart(UriPartial.Authority);
                }
            }
            catch (Exception e)
            {
                this.externalHostUrl = string.Empty;
                LoggingService.Instance.LogUnexpected("Failed to get external host URL: " + e.ToString());
            }
        }
        /// <summary>
        /// Time limits are read in UTC, so the value is turned into local time for the write and
        /// restored after base.Update.
        /// </summary>
        public void Update(ShareEntity entity)
        {
            if (entity != null)
            {
                // Set utc for current processing
                DateTime? timeLimit = entity.TimeLimit;

                // Convert utc in client localization
                if (entity.TimeLimit.HasValue)
                    entity.TimeLimit = ((DateTime)entity.TimeLimit).ToLocalTime();

                this.EnsureExternalHostUrlInShareLink(entity);
                base.Update(entity);

                // restore utc for current processing
                entity.TimeLimit = timeLimit;
            }
        }
        public ShareEntity[] GetActiveEntities()
        {
            SPQuery query = new SPQuery()
            {
                Query = string.Format(@"<Where>
                            <Eq>
                                <FieldRef Name='{0}' />    
                                <Value Type='Boolean'>1</Value>
                            </Eq>
                        </Where>", "LSFP_Active")
            };

            return GetEntities(query);
        }
        /// <summary>
        /// Matches the GUID against the item's leaf name and returns the first hit, or null.
        /// </summary>
        public ShareEntity GetEntityByHash(Guid hash)
        {
            SPQuery query = new SPQuery()
            {
                Query = string.Format(@"<Where>
                        <Eq>
                            <FieldRef Name='FileLeafRef' />
                            <Value Type='Text'>{0}</Value>
                        </Eq>
                    </Where>", hash.ToString())
            };

            return GetEntities(query).FirstOrDefault();
        }
        public override ShareEntity[] GetEntities()
        {
            SPQuery query = new SPQuery() { DatesInUtc = true };
            return GetEntities(query);
        }
        /// <summary>
        /// Every query, including those from GetActiveEntities, GetEntityByHash and callers, is
        /// forced to UTC dates and 5000 rows, and each result gets its link host rewritten.
        /// </summary>
        public override ShareEntity[] GetEntities(SPQuery query)
        {
            query.DatesInUtc = true;
            // Apply hardcoded row limit of 5000.
            query.RowLimit = 5000;

            var entities = base.GetEntities(query);

            foreach (var entity in entities)
            {
                this.EnsureExternalHostUrlInShareLink(entity);
            }

            return entities;
        }
        /// <summary>
        /// Applies the same host rewrite to a single item; a null result passes through.
        /// </summary>
        public ShareEntity GetEntityById(int id)
        {
            var entity = base.GetEntityById(id);
            this.EnsureExternalHostUrlInShareLink(entity);

            return entity;
        }
        /// <summary>
        /// Replaces the link's current authority with the external one wherever that text occurs,
        /// keeping path and query. A parse failure is logged and leaves the link as stored.
        /// </summary>
        private void EnsureExternalHostUrlInShareLink(ShareEntity entity)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.externalHostUrl)
                    && entity != null
                    && entity.ShareLink != null
                    && !string.IsNullOrWhiteSpace(entity.ShareLink.Url))
                {
                    Uri uri = new Uri(entity.ShareLink.Url);
                    entity.ShareLink.Url = entity.ShareLink.Url.Replace(uri.GetLeftPart(UriPartial.Authority), this.externalHostUrl);
                }
            }
            catch (Exception e)
            {
                LoggingService.Instance.LogUnexpected("Failed to ensure external host URL: " + e.ToString());
            }
        }
    }
}
