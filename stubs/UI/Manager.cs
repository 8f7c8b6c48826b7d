// Stand-in for ALBELOR.UI.Manager: the host application's bus and the session of the machine it runs on.
using ALBELOR.MQ;

namespace ALBELOR.UI.Manager;

public static class Application
{
    public static Bus Bus { get; } = new();
}

public interface ISessionInfo
{
    ClientEnvironment ClientEnvironment { get; }
}

public record ClientEnvironment(string MachineId);
