using System;

namespace Quabeno.Tools.SharePoint.Data
{
  /// <summary>Entity class for SharePoint tasks.</summary>
  internal class TaskEntity : ItemEntity
  {
    /// <summary>Gets or sets the selected item predecessor IDs.</summary>
    /// <value>Selected item predecessor IDs.</value>
    [FieldMapping("c3a92d97-2b77-4a25-9698-3ab54874bc6f")]
    public string SelectedPredecessors { get; set; }

    /// <summary>Gets or sets the priority.</summary>
    /// <value>Priority.</value>
    [FieldMapping("a8eb573e-9e11-481a-a8c9-1104a54b2fbd")]
    public string Priority { get; set; }

    /// <summary>Gets or sets the task status.</summary>
    /// <value>Task status.</value>
    [FieldMapping("c15b34c3-ce7d-490a-b133-3f4de8801b76")]
    public string TaskStatus { get; set; }

    /// <summary>Gets or sets the percent complete.</summary>
    /// <value>Percent complete.</value>
    [FieldMapping("d2311440-1ed6-46ea-b46d-daa643dc3886")]
    public int PercentComplete { get; set; }

    /// <summary>Gets or sets the IDs of assigned persons.</summary>
    /// <value>IDs of assigned persons.</value>
    [FieldMapping("53101f38-dd2e-458c-b245-0c236cc13d1a")]
    public int[] AssignedToPersonIds { get; set; }

    /// <summary>Gets or sets the task description.</summary>
    /// <value>Task description.</value>
    [FieldMapping("7662cd2c-f069-4dba-9e35-082cf976e170")]
    public string TaskDescription { get; set; }

    /// <summary>Gets or sets the start date.</summary>
    /// <value>Start date.</value>
    [FieldMapping("64cd368d-2f95-4bfc-a1f9-8d4324ecb007")]
    public DateTime? StartDate { get; set; }

    /// <summary>Gets or sets the task due date.</summary>
    /// <value>Task due date.</value>
    [FieldMapping("cd21b4c2-6841-4f9e-a23a-738a65f99889")]
    public DateTime? TaskDueDate { get; set; }
  }
}
