// Stands in for the maker's UniformResourceName library (not available): a Uniform Resource Name,
// "urn:<namespace identifier>:<namespace specific string>", compared by value.
namespace UniformResourceName
{
    /// <summary>The namespace identifier (NID) of a URN, compared without case; empty for a URN made
    /// from its namespace specific string alone.</summary>
    public readonly struct NamespaceIdentifier : IEquatable<NamespaceIdentifier>
    {
        private readonly string? _value;

        internal NamespaceIdentifier(string value) => _value = value;

        public bool IsEmpty => string.IsNullOrEmpty(_value);

        public bool Equals(NamespaceIdentifier other) =>
            string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object? obj) => obj is NamespaceIdentifier other && Equals(other);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
        public override string ToString() => _value ?? string.Empty;
    }

    public sealed class Urn : IEquatable<Urn>
    {
        private const string Scheme = "urn";

        private readonly string _namespaceSpecificString;

        private Urn(NamespaceIdentifier namespaceIdentifier, string namespaceSpecificString)
        {
            NamespaceIdentifier = namespaceIdentifier;
            _namespaceSpecificString = namespaceSpecificString;
        }

        public NamespaceIdentifier NamespaceIdentifier { get; }

        /// <summary>A URN with an empty namespace identifier.</summary>
        public static Urn FromNss(string nss) =>
            new(default, nss ?? throw new ArgumentNullException(nameof(nss)));

        /// <summary>Reads "urn:&lt;nid&gt;:&lt;nss&gt;" (the scheme in any case; the nid letters, digits and
        /// hyphens, or empty; the nss not empty and free to hold colons).</summary>
        public static bool TryParse(string? text, out Urn urn)
        {
            urn = null!;
            var parts = text?.Split(':', 3);
            if (parts is not { Length: 3 } || !parts[0].Equals(Scheme, StringComparison.OrdinalIgnoreCase)) return false;
            if (parts[1].Any(c => !(char.IsAsciiLetterOrDigit(c) || c == '-')) || parts[2].Length == 0) return false;
            urn = new Urn(new NamespaceIdentifier(parts[1]), parts[2]);
            return true;
        }

        public bool Equals(Urn? other) =>
            other is not null && NamespaceIdentifier.Equals(other.NamespaceIdentifier)
                              && string.Equals(_namespaceSpecificString, other._namespaceSpecificString, StringComparison.Ordinal);

        public override bool Equals(object? obj) => obj is Urn other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(NamespaceIdentifier, _namespaceSpecificString);
        public override string ToString() => $"{Scheme}:{NamespaceIdentifier}:{_namespaceSpecificString}";
    }
}

namespace UniformResourceName.Strict
{
    internal static class NamespaceMarker { }
}
