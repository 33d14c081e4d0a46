namespace Torritix.TechHub.Plugins;

/// <summary>
///     Collects the standby and hibernate settings of a device.
/// </summary>
public interface IStandbyHibernateInfoRetriever
{
    /// <summary>
    ///     Gets the sleep capabilities, sleep timeouts and the active power plan.
    /// </summary>
    StandbyHibernateInfoEx GetStandbyHibernateInfo();
}
