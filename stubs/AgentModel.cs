// Replacement of the maker's AgentModel library: an agent takes messages; a log message is a format with its arguments.
namespace AgentModel
{
    public interface IAgent<T>
    {
        Task Send(T message);
    }
}

namespace AgentModel.Contract
{
    public sealed record LogMessage(string Format, params object[] Args)
    {
        public override string ToString() => string.Format(Format, Args);
    }
}
