// Stand-in for the ALBELOR.MQ message bus: commands delivered synchronously to one handler per type.
namespace ALBELOR.MQ;

public interface ICommand
{
}

/// <summary>Sends its commands in order and skips nulls.</summary>
public class BatchCommand : ICommand
{
    public bool IsTransaction { get; }
    public ICommand?[] Commands { get; }

    public BatchCommand(bool isTransaction, params ICommand?[] commands)
    {
        IsTransaction = isTransaction;
        Commands = commands;
    }

    public BatchCommand(params ICommand?[] commands) : this(false, commands)
    {
    }
}

public class Bus
{
    private readonly Dictionary<Type, Action<ICommand>> Handlers = new();

    public void Register<TCommand>(Action<TCommand> handler) where TCommand : ICommand
        => Handlers[typeof(TCommand)] = c => handler((TCommand)c);

    /// <summary>A handler's exception reaches the sender.</summary>
    public void Send(ICommand? command)
    {
        switch (command)
        {
            case null:
                return;
            case BatchCommand batch:
                foreach (var c in batch.Commands) Send(c);
                return;
            default:
                if (!Handlers.TryGetValue(command.GetType(), out var handler))
                    throw new InvalidOperationException($"No handler for {command.GetType().Name}");
                handler(command);
                return;
        }
    }
}
