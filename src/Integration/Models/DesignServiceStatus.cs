namespace LanlaZa.DesignServiceApplication.Integration.Models
{
    /// <summary>
    /// Order statuses of the design service, in the order of their identifiers in <see cref="Consts"/>;
    /// the names travel as they are spelled here.
    /// </summary>
    public enum DesignServiceStatus
    {
        pending,
        predesign,
        sent_for_design,
        design_in_progress,
        rush_design,
        redesign,
        hold_released,
        on_hold,
        needs_approval,
        sent_for_approval,
        ready_for_download,
        sent_to_manufacturer,
        at_manufacturer,
        shipped,
        manufacturing_hold,
        cancelled,
        complete,
        closed
    }
}
