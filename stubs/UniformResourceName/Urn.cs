// Stands in for the maker's UniformResourceName library (not available): a Uniform Resource Name,
// "urn:<namespace identifier>:<namespace specific string>".
namespace UniformResourceName
{
    /// <summary>The namespace identifier (NID) of a URN; empty for a URN made from its NSS alone.</summary>
    public readonly struct NamespaceIdentifier : IEquatable<NamespaceIdentifier>
    {
        private readonly string? _value;

        public NamespaceIdentifier(string value) => _value = value;

        public static NamespaceIdentifier Empty => default;

        public bool IsEmpty => string.IsNullOrEmpty(_value);

        public string Value => _value ?? string.Empty;

        public bool Equals(NamespaceIdentifier other) =>
            string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object? obj) => obj is NamespaceIdentifier other && Equals(other);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
        public override string ToString() => Value;

        public static bool operator ==(NamespaceIdentifier left, NamespaceIdentifier right) => left.Equals(right);
        public static bool operator !=(NamespaceIdentifier left, NamespaceIdentifier right) => !left.Equals(right);
    }

    public sealed class Urn : IEquatable<Urn>
    {
        private const string Scheme = "urn";

        private Urn(NamespaceIdentifier namespaceIdentifier, string namespaceSpecificString)
        {
            NamespaceIdentifier = namespaceIdentifier;
            NamespaceSpecificString = namespaceSpecificString;
        }

        public NamespaceIdentifier NamespaceIdentifier { get; }

        public string NamespaceSpecificString { get; }

        /// <summary>A URN with an empty namespace identifier.</summary>
        public static Urn FromNss(string nss) =>
            new(NamespaceIdentifier.Empty, nss ?? throw new ArgumentNullException(nameof(nss)));

        /// <summary>Reads "urn:&lt;nid&gt;:&lt;nss&gt;" (the scheme in any case; the nid may be empty).</summary>
        public static bool TryParse(string? text, out Urn urn)
        {
            urn = null!;
            if (text is null) return false;
            var parts = text.Split(':', 3);
            if (parts.Length != 3 || !parts[0].Equals(Scheme, StringComparison.OrdinalIgnoreCase)) return false;
            if (parts[1].Any(c => !(char.IsAsciiLetterOrDigit(c) || c == '-')) || parts[2].Length == 0) return false;
            urn = new Urn(new NamespaceIdentifier(parts[1]), parts[2]);
            return true;
        }

        public bool Equals(Urn? other) =>
            other is not null && NamespaceIdentifier.Equals(other.NamespaceIdentifier)
                              && string.Equals(NamespaceSpecificString, other.NamespaceSpecificString, StringComparison.Ordinal);

        public override bool Equals(object? obj) => obj is Urn other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(NamespaceIdentifier, NamespaceSpecificString);
        public override string ToString() => $"{Scheme}:{NamespaceIdentifier}:{NamespaceSpecificString}";

        public static bool operator ==(Urn? left, Urn? right) => left?.Equals(right) ?? right is null;
        public static bool operator !=(Urn? left, Urn? right) => !(left == right);
    }
}

namespace UniformResourceName.Strict
{
    internal static class NamespaceMarker { }
}
