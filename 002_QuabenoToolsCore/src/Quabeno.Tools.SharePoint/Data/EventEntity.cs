/*
 * Event item entity whose properties are mapped by field GUID rather than by internal name, so
 * FieldMappingAttribute resolves each of them by id. Start and end dates are nullable so that
 * empty fields can map to null.
 */
using System;

namespace Quabeno.Tools.SharePoint.Data
{
    internal class EventEntity : ItemEntity
    {
        [FieldMapping("288f5f32-8462-4175-8f09-dd7ba29359a9")]
        public string Location { get; set; }

        [FieldMapping("64cd368d-2f95-4bfc-a1f9-8d4324ecb007")]
        public DateTime? StartDate { get; set; }

        [FieldMapping("2684f9f2-54be-429f-ba06-76754fc056bf")]
        public DateTime? EndDate { get; set; }

        [FieldMapping("9da97a8a-1da5-4a77-98d3-4bc10456e700")]
        public string Description { get; set; }

        [FieldMapping("6df9bd52-550e-4a30-bc31-a4366832a87d")]
        public string Category { get; set; }

        [FieldMapping("7d95d1f4-f5fd-4a70-90cd-b35abc9b5bc8")]
        public bool IsAllDayEvent { get; set; }
        
        /// <summary>
        /// These last three have internal setters, so code outside this assembly can read them but
        /// not set them.
        /// </summary>
        [FieldMapping("08fc65f9-48eb-4e99-bd61-5946c439e691")]
        public bool HasWorkspace { get; internal set; }
        
        [FieldMapping("881eac4a-55a5-48b6-a28e-8329d7486120")]
        public string WorkspaceUrl { get; internal set; }

        [FieldMapping("f2e63656-135e-4f1c-8fc2-ccbe74071901")]
        public bool IsRecurringEvent { get; internal set; }
    }
}
