// Replacement of the maker's UniformResourceName library: a namespace identifier compared by value.
namespace UniformResourceName;

public sealed record Nid(string Value)
{
    public override string ToString() => Value;
}
